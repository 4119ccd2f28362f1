/*
 * Turns a door into a scene switch: GoOther or GoOwn arms the door, and once it is tapped while
 * the current brain FSM is idle, the door's open animation plays and then either the other user's
 * garden or the own garden is loaded. The isOpen flag, set from the animation's completion
 * handler, links the tap to the load.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Util;
using Spine;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Selririx.Pocoran.Controllers
{
    public class RoomToGarden : CustomMonoBehaviour
    {
        private bool isOpen = false;
        private PlayMakerFSM fsm;
        
        public void GoOther(long userId)
        {
            OpenTheDoor();

            // Loading waits for isOpen and then 0.3 seconds more, so nothing loads until the door
            // has been tapped and has opened.
            CoroutineCommon.WaitForCondition(() => isOpen, () =>
            {
                CoroutineCommon.WaitForSeconds(0.3f, () =>
                {
                    var args = new Dictionary<string, object>()
                    {
                        {"hostUserId", userId}
                    };
                    SceneManager.Instance.Load(SceneManager.SceneName.OtherGarden, args);
                });
            });
        }

        public void GoOwn()
        {
            OpenTheDoor();
            CoroutineCommon.WaitForCondition(() => isOpen, () =>
            {
                CoroutineCommon.WaitForSeconds(0.3f, () =>
                {
                    var args = new Dictionary<string, object>();
                    SceneManager.Instance.Load(SceneManager.SceneName.Garden, args);
                });
            });
        }

        private void OpenTheDoor()
        {
            if (fsm == null)
            {
                fsm = ColomeUtil.GetCurrentBrainFsm();
            }

            // The click subscription is set up only once a PolygonCollider2D exists on this
            // object; the Where filter drops taps while the FSM is missing or busy.
            CoroutineCommon.WaitForCondition(() => GetComponent<PolygonCollider2D>() != null, () =>
            {
                var box = GetComponent<PolygonCollider2D>();
                box.OnPointerClickEventAsObservable().Where(_ => fsm != null && fsm.IsIdle()).Subscribe(_ =>
                {
                    // Marking the FSM busy makes the filter above ignore further taps while the
                    // door opens.
                    fsm.GoBusy();
                    var actor = GetComponentInChildren<SkeletonAnimation>();
                    actor.state.SetAnimation(0, "open", false);
                    actor.state.Complete += (state, trackIndex, loopCount) =>
                    {
                        if (state.ToString() == "open")
                        {
                            isOpen = true;
                        }
                    };
                }).AddTo(gameObject);
            });
        }
    }
}
