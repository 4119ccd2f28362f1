/*
 * Serializable record for a quest gimmick: id, name, isometric position and sorting order.
 */
using System;

namespace Selririx.Pocoran.Models.Quest
{
    [Serializable]
    public class GimmickModel
    {
        public long id;
        public string name;
        public IsometricPosition position;
        public int sortingOrder;
    }
}
