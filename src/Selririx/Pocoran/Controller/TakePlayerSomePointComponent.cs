/*
 * Moves the player to a fixed point when a collider is clicked. Initialize starts a coroutine that
 * waits until the player manager has a player controller, then subscribes the collider's click to
 * a move toward movePoint.
 */
using UnityEngine;
using System.Collections;
using Selririx.Framework;
using System;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Managers.Outing;
using UniRx.Triggers;
using Selririx.Pocoran.Managers;
using UniRx;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller
{


    /// <summary>
    /// 任意の位置にPlayerを移動させるトリガー.
    /// </summary>
    public class TakePlayerSomePointComponent : CustomMonoBehaviour
    {
        [SerializeField]
        private Collider2D trrigerCollider;

        [SerializeField]
        private Vector2 movePoint;

        public void Initialize()
        {

            StartCoroutine(InnerInit());

        }

        IEnumerator InnerInit()
        {
            // The condition is checked each frame; the click is not wired until a player
            // controller is present.
            yield return new WaitUntil(() =>
            {
                return SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController != null;
            });

            // Each call to Initialize adds another click subscription.
            trrigerCollider.OnPointerClickEventAsObservable().Subscribe(_ =>
            {
                SingletonMonoBehaviour<OutingPlayerManager>.Instance.Move(movePoint);
            });
        }
    }
}
