/*
 * Represents one selectable item in a step game. A tap event from its renderer is mapped to the
 * item itself. Selecting the item runs the async action paired with its currently assigned result
 * case, then emits the item.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Triggers;

namespace Selririx.Pocoran.Controller
{

    public class StepItemController : Selririx.Framework.CustomMonoBehaviour
    {
        public Collider2D Collider
        {
            get
            {
                // The component lookup runs only when no collider was assigned in the inspector,
                // and the result is cached in the serialized field.
                if (collider == null)
                {
                    collider = GetComponent<Collider2D>();
                }
                return collider;
            }
        }

        public StepResultCase AssignedResult
        {
            get { return assignedResult; }
            set { assignedResult = value; }
        }

        [SerializeField]
        private Collider2D collider;

        [SerializeField]
        private AsyncActionStepResultPair[] resultActions;
        
        [SerializeField]
        private StepResultCase assignedResult = StepResultCase.Hit;

        public System.IObservable<StepItemController> OnTapAsObservable()
        {
            return renderer.OnRendererUpAsObservable()
                .Select(_ => this);
        }

        public System.IObservable<StepItemController> SelectAsObservable()
        {
            var currentAction = GetCurrentAction();
            // Without a matching action the item is emitted at once; otherwise it is emitted after
            // the action's observable produces a value.
            return currentAction == null ? Observable.Return(this) : currentAction.ToObservable().Select(_ => this);
        }

        private AsyncActionBehaviour GetCurrentAction()
        {
            if (resultActions == null) return null;
            for (int i = 0; i < resultActions.Length; i++)
            {
                var action = resultActions[i];
                // The first pair whose case equals the assigned result wins, so later pairs with
                // the same case are ignored; a null array or no match yields null.
                if (action.resultCase == assignedResult)
                {
                    return action.asyncAction;
                }
            }
            return null;
        }

        [System.Serializable]
        private class AsyncActionStepResultPair
        {
            public AsyncActionBehaviour asyncAction;
            public StepResultCase resultCase = StepResultCase.Hit;
        }


    }
}
