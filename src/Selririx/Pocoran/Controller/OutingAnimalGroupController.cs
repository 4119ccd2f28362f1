/*
 * Holds the outing animal controllers and exposes animal taps as a read-only observable. The
 * Subject behind it stays private, so subscribers can listen but cannot emit.
 */
using System;
using Selririx.Framework;
using System.Collections.Generic;
using UnityEngine;

using UniRx;

namespace Selririx.Pocoran.Controller
{
    public class OutingAnimalGroupController : CustomMonoBehaviour
    {
        public List<OutingAnimalController> animalControllers = new List<OutingAnimalController>();

        /// <summary>
        /// アニメーションをタップしたときにオブザーバーに通知する.
        /// </summary>
        private readonly Subject<OutingAnimalController> onTapAnimal = new Subject<OutingAnimalController>();
        public System.IObservable<OutingAnimalController> OnTapAnimalAsObservable
        {
            // AsObservable wraps the Subject so callers cannot cast it back and push values.
            get { return onTapAnimal.AsObservable<OutingAnimalController>();}
        }
    }
}
