/*
 * Base for components that start some work and call the given callback once it has finished.
 */
using System;
using UniRx;
using UnityEngine;
using Selririx.Framework;
using UniRx.Operators;

namespace Selririx.Pocoran.Common {
    /// <summary>
    /// AsyncActionBehaviourClass.
    /// </summary>
    public abstract class AsyncActionBehaviour : MonoBehaviour {
        public abstract void Invoke(Action onCompleted);

    }
}
