/*
 * Serializable placed-item record that keeps its grid coordinates in plain x, y and z ints.
 * SetIsometricPosition copies them in, and GetIsometricPosition builds a new IsometricPosition
 * from them without touching the position field. TerritoryItemModeles wraps a list of these items
 * that starts empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Selririx.Pocoran.Models
{
    [Serializable]
    public class TerritoryItemModel
    {
        public IsometricPosition position;
        public long itemId;
        public string name;
        public string itemType;
        public int x;
        public int y;
        public int z;
        public int rotation;
        public int sorttingOrder;

        public void SetIsometricPosition(IsometricPosition isopos)
        {
            x = isopos.x;
            y = isopos.y;
            z = isopos.z;

        }

        public IsometricPosition GetIsometricPosition()
        {
            return new IsometricPosition(x,y,z);
        }

    }

    [Serializable]
    public class TerritoryItemModeles
    {
        public List<TerritoryItemModel> territoryItemModels = new List<TerritoryItemModel>();
    }
}
