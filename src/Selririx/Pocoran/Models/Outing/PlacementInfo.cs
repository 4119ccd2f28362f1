/*
 * Serializable placement record holding an id, an isometric position, a rotate flag and a field
 * object instance.
 */
using System;

namespace Selririx.Pocoran.Models.Outing
{
    [Serializable]
    public class PlacementInfo
    {
        public long id;
        public IsometricPosition position;
        public bool isRotate;
        public FieldObjectInstance instance;
    }
}
