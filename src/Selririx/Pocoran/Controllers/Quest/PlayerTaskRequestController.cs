/*
 * Passes animation and transform requests for a player through two subjects to whatever
 * subscribes. Each observable stops when this object is destroyed. A Subject keeps nothing, so
 * requests sent while no one is subscribed are lost.
 */
using UnityEngine;
using Selririx.Framework;
using UniRx;
using System;

namespace Selririx.Pocoran.Controllers.Quest
{
    public class PlayerTaskRequestController : CustomMonoBehaviour
    {
        /// <summary>
        /// Tuple holds animation name, loop flag and completion callback, in that order.
        /// </summary>
        protected readonly Subject<Tuple<string, bool, Action>> onRequestPlayerAnimation = new Subject<Tuple<string, bool, Action>>();
        public IObservable<Tuple<string, bool, Action>> OnRequestPlayerAnimationObservable { get { return onRequestPlayerAnimation.TakeUntilDestroy(gameObject).AsObservable(); } }
        public void SetAnimationRequest(string animationName, bool loop, Action completedAction)
        {
            onRequestPlayerAnimation.OnNext(Tuple.Create(animationName, loop, completedAction));
        }

        /// <summary>
        /// Tuple holds position then scale.
        /// </summary>
        protected readonly Subject<Tuple<Vector3, Vector3>> onRequestPlayerTransform = new Subject<Tuple<Vector3, Vector3>>();
        public IObservable<Tuple<Vector3, Vector3>> OnRequestPlayerTransformObservable { get { return onRequestPlayerTransform.TakeUntilDestroy(gameObject).AsObservable(); } }
        public void SetTransformRequest(Vector3 position, Vector3 scale)
        {
            onRequestPlayerTransform.OnNext(Tuple.Create(position, scale));
        }
    }
}
