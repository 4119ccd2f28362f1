/*
 * Plays a one-shot sound for each fireworks particle on the frame that particle is emitted.
 */
using Selririx.Pocoran.Managers;

using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    public class FireworksSoundController : MonoBehaviour
    {
        public ParticleSystem fireworks;
        public SoundManager particleSound;

        void Update()
        {
            ParticleSystem.Particle[] p = new ParticleSystem.Particle[fireworks.particleCount];
            int num = fireworks.GetParticles(p);
            for (int i = 0; i < num; i++)
            {
                // A particle whose remaining lifetime still equals its start lifetime has not aged
                // yet, so it counts as new. Each such particle gets its own sound instance at this
                // object's position, which is destroyed when playback ends.
                if (p[i].lifetime == p[i].startLifetime)
                {
                    SoundManager particleSoundTmp = Instantiate(particleSound);
                    particleSoundTmp.transform.position = transform.position;
                    particleSoundTmp.Play();
                    particleSoundTmp.DestroyOnFinish();
                }
            }
        }
    }
}
