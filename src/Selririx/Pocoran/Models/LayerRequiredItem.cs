/*
 * Serializable pair of a layer and an item id, exposed through read-only properties.
 */
namespace Selririx.Pocoran.Models
{
    using System;
    using UnityEngine;
    using Selririx.Pocoran.Managers;
    using Selririx.Framework;
    using Selririx.Pocoran.Util;

    [Serializable]
    public class LayerRequiredItem
    {
        public long layer;
        public long itemId;

        public long Layer { get { return layer; } }
        public long ItemId { get { return itemId; } }
    }
}
