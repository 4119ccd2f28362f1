/*
 * Holds references to the advent and collect particle systems, plus the sub-emitters that belong
 * to the collect effect.
 */
using System.Collections.Generic;
using Selririx.Framework;
using UnityEngine;

public class CollectParticle:CustomMonoBehaviour{
	public ParticleSystem adventParticle;
	public ParticleSystem collectParticle;
	public List<ParticleSystem> collectParticleSubEmitters;
}
