/*
 * Per-cell grid flags for whether a cell exists and whether it can be stood on or placed on. All
 * three default to false, and the constructor does not set sortingOrder, so it starts at 0.
 */
using System;
using UnityEngine;

namespace Selririx.Pocoran.Models
{
    [Serializable]
    public class GridState
    {
        public bool isExist;
        public bool canStandOn;
        public bool canPutOn;
        public int sortingOrder;

        public GridState(bool isExist = false, bool canStandOn = false, bool canPutOn = false)
        {
            this.isExist = isExist;
            this.canStandOn = canStandOn;
            this.canPutOn = canPutOn;
        }
    }
}
