/*
 * Moves the particles of an effect system along generated paths to a collect point. Initialize
 * caps both particle systems at the same count, and Play starts the kick system. Once the effect
 * system holds its full count, Start builds one PathAnimation per particle and resets the clock.
 * After Play, Update rewrites every particle position from its path each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Service.Common;


namespace Selririx.Pocoran.Controllers
{
  public class CollectibleParticle : CustomMonoBehaviour
  {
    public ParticleSystem kickParticle;
    public ParticleSystem effectParticle;
    ParticleSystem.Particle[] particles;
    public int particleCount;
    public Vector3 collectPoint;
    public float waitTime;
    List<PathAnimation> pathAnimationList = new List<PathAnimation>();
    bool isPlayStart;

    float time;

    public void Initialize( int particleCount, Vector3 collectPoint )
    {
      this.collectPoint = collectPoint;
      kickParticle.maxParticles = particleCount;
      effectParticle.maxParticles = particleCount;
    }

    public void Play()
    {
      kickParticle.Play();
      isPlayStart = true;
    }

    public void Start()
    {
      // Fires only on a frame when the effect system is full, and TakeWhile ends the stream on the
      // first such frame after the paths exist, so the paths are built once.
      this.UpdateAsObservable()
          .Where( _ => effectParticle.particleCount == effectParticle.maxParticles )
          .TakeWhile( l => pathAnimationList.Count == 0 )
          .Subscribe( _ =>
          {
            int len = effectParticle.particleCount;
            particles = new ParticleSystem.Particle[len];
            effectParticle.GetParticles( particles );

            for ( int i = 0; i < effectParticle.maxParticles; i++ )
            {
              ParticleSystem.Particle p = particles[i];

              PathAnimation pathAnimation = new PathAnimation();
              // Time of the middle x keyframe: the mean of lifetime and waitTime, jittered by up
              // to half of itself; lifetime 2 and waitTime 1 give 1.5, so a time between 0.75 and
              // 2.25.
              float lifeRes = ( p.lifetime + waitTime ) / 2;
              lifeRes += UnityEngine.Random.Range( -lifeRes / 2, lifeRes / 2 );

              Keyframe frameX1 = new Keyframe( 0, p.position.x, 0, 0 );
              Keyframe frameY1 = new Keyframe( 0, p.position.y );

              Keyframe frameX2 = new Keyframe( p.lifetime - waitTime, p.position.x );
              // Each particle keeps its start x and rises 0.5 until waitTime before the end of its
              // lifetime; x then swings to a random offset in -2..2, and both axes finish at
              // collectPoint.
              Keyframe frameY2 = new Keyframe( p.lifetime - waitTime, p.position.y + 0.5f );

              Keyframe frameX3 = new Keyframe( lifeRes, UnityEngine.Random.Range( -2f, 2f ) );

              Keyframe frameX4 = new Keyframe( p.lifetime, collectPoint.x );
              Keyframe frameY4 = new Keyframe( p.lifetime, collectPoint.y );

              pathAnimation.CreateAnimationX( false, new Keyframe[] { frameX1, frameX2, frameX3, frameX4 } );
              pathAnimation.CreateAnimationY( false, new Keyframe[] { frameY1, frameY2, frameY4 } );
              pathAnimationList.Add( pathAnimation );
            }

            time = 0;
          } )
          .AddTo( gameObject );
    }

    public void Update()
    {
      if ( !isPlayStart || pathAnimationList.Count == 0 )
      {
        return;
      }

      time += UnityEngine.Time.deltaTime;

      int len = effectParticle.particleCount;
      particles = new ParticleSystem.Particle[len];
      effectParticle.GetParticles( particles );

      // Paths are indexed by particle slot, so the live particle count must not exceed the number
      // of paths built.
      for ( int i = 0; i < particles.Length; i++ )
      {
        particles[i].position = pathAnimationList[i].GetPath( time );
      }

      effectParticle.SetParticles( particles, particles.Length );
    }
  }
}
