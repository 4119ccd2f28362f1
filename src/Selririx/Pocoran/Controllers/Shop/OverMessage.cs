using UnityEngine;

namespace Selririx.Pocoran.Controllers.Shop
{
	public class OverMessage : MonoBehaviour
	{
		public float lifeTime = 1.0f;
		private float time;

		// Use this for initialization
		void Start ()
		{
			time = 0;	
		}
	
		// Update is called once per frame
		void Update ()
		{
			time += Time.deltaTime;
			// Uses scaled time, so a lower Time.timeScale lengthens the lifetime. The default 1.0
			// gives about one second.
			if (time > lifeTime) {
				GameObject.Destroy (this.gameObject);
			}
		}
	}


}
