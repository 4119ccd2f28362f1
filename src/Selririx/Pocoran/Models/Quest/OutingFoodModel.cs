/*
 * Serializable record for outing food: an id, an isometric position and a field object instance.
 */
using System;

namespace Selririx.Pocoran.Models.Quest
{
    [Serializable]
    public class OutingFoodModel
    {
        public long id;

        public IsometricPosition position;
        public FieldObjectInstance instance;
    }
}
