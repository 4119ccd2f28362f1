/*
 * Hides player UI during a matching game and restores it when players leave. Joining either the
 * entry list or the playing list hides the player's greeting balloon, and leaving either list
 * shows it again. Joining play also disables the player's profile popup collider until they leave
 * play. For the player owned by this client, joining play also publishes a GestureCloseOrder
 * message and hides the menu. All subscriptions last as long as this game object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Util;


namespace Selririx.Pocoran.Managers.Outing
{
    public class MoguraGameUIHidden : CustomMonoBehaviour
    {
        [SerializeField]
        private MatchingGameSystem gameSystem;
        
        void Start()
        {
            if (gameSystem == null)
            {
                return;
            }
            
            gameSystem.EntryPlayers.ObserveAdd().Subscribe(p =>
            {
                var balloon = p.Value.greetingBalloonController;
                if (balloon != null)
                {
                    balloon.gameObject.SetActive(false);
                }
            }).AddTo(gameObject);
            // Each list shows the balloon on removal whatever the other list holds, so the
            // balloon's visibility follows the most recent event.
            gameSystem.EntryPlayers.ObserveRemove().Subscribe(p =>
            {
                var balloon = p.Value.greetingBalloonController;
                if (balloon != null)
                {
                    balloon.gameObject.SetActive(true);
                }
            }).AddTo(gameObject);
            
            gameSystem.PlayingPlayers.ObserveAdd().Subscribe(p =>
            {
                var balloon = p.Value.greetingBalloonController;
                if (balloon != null)
                {
                    balloon.gameObject.SetActive(false);
                }

                var polarCol = p.Value.ProfilePopupCollider;
                if (polarCol != null)
                {
                    polarCol.enabled = false;
                }

                // Only this client's own player closes the gesture UI and the menu, since those
                // belong to this client.
                if (p.Value.photonView.isMine)
                {
                    MessageBroker.Default.Publish(new GestureCloseOrder());
                    SingletonMonoBehaviour<Menu>.Instance.IsShow = false;
                }

            }).AddTo(gameObject);
            // The menu hidden when play starts is not shown again here.
            gameSystem.PlayingPlayers.ObserveRemove().Subscribe(p =>
            {
                var balloon = p.Value.greetingBalloonController;
                if (balloon != null)
                {
                    balloon.gameObject.SetActive(true);
                }
                
                var polarCol = p.Value.ProfilePopupCollider;
                if (polarCol != null)
                {
                    polarCol.enabled = true;
                }
            }).AddTo(gameObject);
        }
    }
}
