using UnityEngine;

public class ParticleDestroyer : MonoBehaviour
{

	ParticleSystem particle;

	// Use this for initialization
	void Start ()
	{
		particle = GetComponent <ParticleSystem> ();
	}

	// Update is called once per frame
	void Update ()
	{
		//pariticleの生存状態をチェック。生きていなければ殺す
		if (!particle.IsAlive (true)) {
			// IsAlive(true) includes child systems, so destruction waits until all of them finish.
			Destroy (gameObject);
		}
	}
}
