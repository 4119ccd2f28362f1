/*
 * Base for pooled cells: OnItemEnable fills a cell with data, and OnItemDisable runs before it is
 * moved.
 */
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
    public abstract class ReusingScrollItem<T> : UIMonoBehaviour
    {
        public abstract void OnItemEnable(T data);
        public abstract void OnItemDisable();
    }
}
