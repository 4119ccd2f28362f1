/*
 * Serializable record of an index with join and end IsometricPosition values.
 */
using System;

namespace Selririx.Pocoran.Models {

    [Serializable]
    public class ActionPointData {
        public int index;
        public IsometricPosition joinPoint;
        public IsometricPosition endPoint;
    }
}
