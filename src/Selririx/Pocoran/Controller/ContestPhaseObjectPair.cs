/*
 * Inspector pairing of a contest phase with the object to show for it.
 */
using System;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    [Serializable]
    class ContestPhaseObjectPair
    {
        public Model.ContestPhase phase;
        public GameObject gameObject;
    }
}
