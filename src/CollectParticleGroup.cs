/*
 * Holds a list of CollectParticle components as one group.
 */
using System.Collections.Generic;
using Selririx.Framework;

public class CollectParticleGroup:CustomMonoBehaviour{

	public List<CollectParticle> collectParticles;
}
