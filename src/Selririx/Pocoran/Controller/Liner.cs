/*
 * Base for components that run a timed action on a transform as an observable and can be stopped
 * or destroyed. It also shifts the sorting order of the inherited renderers.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Models;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    public abstract class Liner : CustomMonoBehaviour
    {
        private int[]   originalSortingOrders;

        public abstract IObservable<Transform> Invoke(Transform target, float duration, bool stopOnFinished = true);

        public abstract void Stop();

        public abstract void Destroy();

        public virtual void SetSortingOrder(int order)
        {
            if (renderers == null)
                return;

            // The first call records each renderer's order, so later calls offset from that record
            // instead of adding up. An order of 3 becomes 13 for 10, then 8 for 5.
            if (originalSortingOrders == null) {
                originalSortingOrders = new int[renderers.Length];

                for (int i = 0, max = renderers.Length; i < max; ++i) {
                    originalSortingOrders[i] = renderers[i].sortingOrder;
                }
            }

            for (int i = 0, max = renderers.Length; i < max; ++i) {
                renderers[i].sortingOrder = originalSortingOrders[i] + order;
            }
        }
    }
}
