/*
 * Serializable master record of a natural object: its id, bundle key, territory footprint, and
 * animation and particle names for idle, tap and removal.
 */
namespace Selririx.Pocoran.Models
{
    using UnityEngine;

    [System.Serializable]
    public class NaturalObjectMasterData
    {
        public long naturalObjectId;
        public string name;
        public string bundleKey;
        public string description;
        public TerritoryModel territoryModel;
        public string  animationName;
        public string  tapAnimationName;
        public string removeAnimationName;
        public string  particleName;
        public string tapPartcileName;
        public string removeParticleName;

        public long GetId()
        {
            return naturalObjectId;
        }
    }
}
