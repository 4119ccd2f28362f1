/*
 * Holds the outing food controllers and a food prefab, and exposes food taps as a read-only
 * observable. The Subject behind it stays private, so only this class can emit tap notifications.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using UnityEngine;

using UniRx;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// お出かけ先食べ物一覧表示のコントローラ.
    /// </summary>
    public class OutingFoodGroupController : CustomMonoBehaviour
    {
        public List<OutingFoodController> foodControllers;
        public OutingFoodController foodPrefab;

        /// <summary>
        /// アニメーションをタップしたときにオブザーバーに通知する.
        /// </summary>
        private readonly Subject<OutingFoodController> onTapFood = new Subject<OutingFoodController>();
        public IObservable<OutingFoodController> OnTapFoodObservable
        {
            // AsObservable hides the Subject's OnNext from subscribers.
            get { return onTapFood.AsObservable<OutingFoodController>();}
        }
    }
}
