/*
 * Slides in a guide panel with status text for the matching game on the same object. While the
 * local player waits, entry additions and removals show how many more players are needed, and the
 * local player leaving hides the panel. For a countdown game, positive seconds show a waiting
 * countdown or, during play, timed messages in descending keyTime order, each hidden after
 * timeMessageDuration; zero or below shows t6. SetText is the single entry point: it cancels a
 * pending hide and shows the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using UniRx;
using System.Linq;
using System;
using Selririx.Pocoran.Controllers.Quest;
using DG.Tweening;

namespace Selririx.Pocoran.Controller
{
    public class MachingGameProgressUIController : CustomMonoBehaviour
    {
        [SerializeField]
        private Text guideText;

        [SerializeField]
        float showDuration;

        [SerializeField]
        RectTransform container;

        [SerializeField]
        Canvas canvas;

        [SerializeField]
        string t6 = "\u3057\u3070\u3089\u304f\u304a\u5f85\u3061\u304f\u3060\u3055\u3044";

        [SerializeField]
        string t1;

        [SerializeField]
        string t2Format;

        [SerializeField]
        string t3Format;

        [SerializeField]
        string t4Format;

        /// <summary>
        /// Messages shown during play once the remaining seconds fall to or below keyTime; sorted
        /// descending in Start.
        /// </summary>
        [SerializeField]
        LeftTimeMessage[] timeMessages;

        [SerializeField]
        float timeMessageDuration;

        [Serializable]
        class LeftTimeMessage
        {
            public float keyTime;
            public string value;
        }

        IDisposable hiddenDispsoable;

        /// <summary>
        /// Index of the next time message to show; reset to 0 when a game starts.
        /// </summary>
        int messageIndex = 0;

        void Start()
        {
            var manager = GetComponent<MatchingGameSystem>();

            if(manager == null)
            {
                return;
            }

            canvas.worldCamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();

            manager.EntryPlayers.ObserveAdd().Subscribe(x =>
            {

                if (!manager.IsWaitingMyPlayer)
                {
                    return;
                }

                // Players still needed; for example, MinPlayerCount 4 with 3 entries gives 1.
                var restNum = manager.MinPlayerCount - manager.EntryPlayers.Count;

                // When no more players are needed, t1 is shown only if the game is already
                // playing.
                if (restNum < 1)
                {
					if(manager.IsPlaying.Value)
					{
						SetText(t1);
					}
                }
                else
                {
                    SetText(string.Format(t2Format, restNum));
                }
            });



            manager.EntryPlayers.ObserveRemove().Subscribe(x => {
                // The local player's entry leaving hides the panel before the waiting check runs.
                if (x.Value.photonView.isMine && isShow)
                {
                    Hide();
                }

                if (!manager.IsWaitingMyPlayer)
                {
                    return;
                }

                var restNum = manager.MinPlayerCount - manager.EntryPlayers.Count;

                // Enough players remain, so the current text is left unchanged.
                if (restNum < 1)
                {
                }
                else
                {
                    SetText(string.Format(t3Format, restNum));
                }
            });

            manager.PlayingPlayers.ObserveRemove().Subscribe(x => {
                if (x.Value.photonView.isMine && isShow)
                {
                    Hide();
                }
            });

            var countdownGameSystem = manager as CountdownMatchingGameSystem;

            if (countdownGameSystem != null)
            {
                // Descending order lets messageIndex move from the longest remaining time to the
                // shortest.
                timeMessages = timeMessages.OrderByDescending(x => x.keyTime).ToArray();

                countdownGameSystem.OnStartGameAsObservable.Subscribe(_ => {
                    messageIndex = 0;
                });

                countdownGameSystem.OnCountdownAsObservable.Subscribe(Secounds =>
                {
                    if (Secounds > 0)
                    {
                        if (manager.IsWaitingMyPlayer)
                        {
                            SetText(string.Format(t4Format, Secounds));
                        }
                        else if (manager.IsPlayingMyPlayer)
                        {
                            if(messageIndex >= timeMessages.Length)
                            {
                                return;
                            }

                            var key = timeMessages[messageIndex];

                            // More seconds remain than this message's key, so it waits. At most
                            // one message advances per tick: with keys 30 and 10 reached at 8
                            // seconds, the 30 message shows first and the 10 message on the next
                            // tick.
                            if(key.keyTime < Secounds)
                            {
                                return;
                            }
                            

                            SetText(key.value);

                            // Stored so the next SetText can cancel this pending hide.
                            hiddenDispsoable = Observable.Timer(TimeSpan.FromSeconds(timeMessageDuration)).Subscribe(_ => {

                                Hide();


                            }).AddTo(gameObject);

                            messageIndex++;
                        }
                    }
                    else
                    {
                        SetText(t6);
                    }
                }).AddTo(countdownGameSystem.gameObject);
            }
        }

        private void SetText(string t)
        {
            // Cancels a hide scheduled by an earlier timed message, so the new text stays up.
            if (hiddenDispsoable != null)
            {
                hiddenDispsoable.Dispose();
            }

            if (!isShow)
            {
                Show();
            }

            guideText.text = t;
        }

		Tweener tweener;
		bool isShow;

        /// <summary>
        /// Kills any running tween so slides don't overlap, then moves the container from x=1080 to
        /// x=0.
        /// </summary>
        void Show()
        {
            if (tweener != null && tweener.IsPlaying())
            {
                tweener.Kill();
            }
			isShow = true;
            canvas.enabled = true;
            container.anchoredPosition = new Vector2(1080, container.anchoredPosition.y);

            tweener = container.DOAnchorPos(new Vector2(0, container.anchoredPosition.y), showDuration);
        }

        void Hide()
        {
            if (tweener != null && tweener.IsPlaying())
            {
                tweener.Kill();
            }
			isShow = false;

            // Slides the container to x=1080 and disables the canvas only after the slide
            // finishes.
            tweener = container.DOAnchorPos(new Vector2(1080, container.anchoredPosition.y), showDuration);
            tweener.OnComplete(()=> {
                canvas.enabled = false;
            });
        }
    }
}
