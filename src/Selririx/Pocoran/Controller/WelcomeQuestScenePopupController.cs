/*
 * A popup that lays out the beginner quests as panels, driven by a PlayMakerFSM on the same
 * object. Show and ShowWithQuestDetail store a close callback, then download all quests. They keep
 * the beginner quests in infos and advance the FSM. If the download fails, they run the callback
 * and destroy the popup. OnInit relies on infos: it builds the header and about buttons, then one
 * cell per quest. Each cell's panel number comes from PanelOrder, and a tap on a cell routes to
 * the clear popup, the quest detail or idle. OnEnd runs the callback, disposes the cells and
 * buttons, and destroys the object.
 */
namespace Selririx.Pocoran.Controller {
    using Selririx.Framework;
    using Selririx.Pocoran.Controllers.Common;
    using Selririx.Pocoran.Dao;
    using Selririx.Pocoran.Manager;
    using Selririx.Pocoran.Managers;
    using Selririx.Pocoran.Models;
    using Selririx.Pocoran.Utils;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;
    [RequireComponent(typeof(PlayMakerFSM))]
    public class WelcomeQuestScenePopupController : Selririx.Framework.UIMonoBehaviour {
        public WelcomeQuestPanelCellController cellPrefab;
        public UICommonButton btnHeader;
        public UICommonButton btnAbout;
        public RectTransform container;
        public GameObject objAllClear;
        public Image imgFinger;
        public CanvasGroup canvasGroup;

        private Action onClosedAction;
        private List<QuestModel> infos;
        private PlayMakerFSM fsm;

        /// <summary>
        /// Maps the i-th beginner quest to a panel number. The first quest uses panel 6, so its
        /// cell gets "QUEST_6_OPEN_OFF", and the second uses panel 2.
        /// </summary>
        public static readonly int[] PanelOrder = new int[] { 6, 2, 7, 3, 8, 1, 5, 9, 4 };

        private QuestModel clearQuest;
        private QuestModel showQuest;
        /// <summary>
        /// Compared with GetQuestNumber to find the quest whose detail is shown after a clear.
        /// </summary>
        public int newQuestOrder;

        public void Show(QuestModel clearQuest, Action onClosedAction) {
            this.clearQuest = clearQuest;
            // When closing with a cleared quest, marks it clear and runs a story check. The
            // caller's callback runs from that check on success and on error alike.
            this.onClosedAction = () => {
                if(clearQuest != null) {
                    clearQuest.IsClear = true;
                    ApplicationMonoBehaviour<TutorialStoryManager>.Instance.NormalStoryCheck(onClosedAction, (error) => {
                        if(onClosedAction != null) {
                            onClosedAction();
                        }
                    });
                    return;
                }

                if(onClosedAction != null) {
                    onClosedAction();
                }
            };

            var dao = new QuestModelDao();
            dao.Download((results) => {
                var all = results.ToList();
                QuestModel.SetQuests(all);
                infos = all.FindAll(info => info.IsBeginnerQuest); // 順番チェンジ意外.
                fsm.GoNext();
            }, (error) => {
                if(onClosedAction != null) {
                    onClosedAction();
                }
                Destroy(gameObject);
            });
        }

        /// <summary>
        /// Same download flow as Show, with no clear handling. The quest is kept in showQuest and
        /// its detail opens once the panels are laid out.
        /// </summary>
        public void ShowWithQuestDetail(QuestModel quest,Action onClosedAction) {
            this.showQuest = quest;
            this.onClosedAction = () => {
                if(onClosedAction != null) {
                    onClosedAction();
                }
            };

            var dao = new QuestModelDao();
            dao.Download((results) => {
                var all = results.ToList();
                QuestModel.SetQuests(all);
                infos = all.FindAll(info => info.IsBeginnerQuest); // 順番チェンジ意外.
                fsm.GoNext();
            }, (error) => {
                if(onClosedAction != null) {
                    onClosedAction();
                }
                Destroy(gameObject);
            });
        }



        public void Show(Action onClosedAction) {
            Show(null, onClosedAction);
        }

        private List<WelcomeQuestPanelCellController> listCell;
        /// <summary>
        /// A coroutine. The header and about buttons are both placed under a new child named
        /// JumpStick, and both close the popup. The about button is created hidden.
        /// </summary>
        private IEnumerator OnInit() {
            fsm = GetComponent<PlayMakerFSM>();
            var cont = new GameObject("JumpStick");
            cont.transform.SetParent(transform, false);

            btnHeader = UICommonButton.HeaderButton("WelcomeQuestScene.HEADER")
                .OnClickCallBack((btn) => {
                    Close();
                })
                .OnInitialize(cont.transform)
                .OnShow();

            btnAbout = UICommonButton.Create(UICommonButton.ButtonColor.BACK, "WelcomeQuestScene.ABOUT")
                .OnClickCallBack((btn) => {
                    Close();
                })
                .OnInitialize(cont.transform)
                .OnPivot(0f, 1f)
                .SetLayout(UICommonButton.ButtonLayout.LEFT_TOP)
                .SetLayoutMarginX(30)
                .SetLayoutMarginY(95)
                .OffShow();

            // Waits one frame before building the cells.
            yield return null;

            listCell = new List<WelcomeQuestPanelCellController>();
            int i = 1;

            Debug.Log("newOrder:" + newQuestOrder);


            for(; i <= infos.Count; i++) {
                var go = Instantiate(cellPrefab);
                // Each panel starts closed. Only the panel whose number equals the cleared quest's
                // order is then sent its OPEN event.
                go.fsm.SendEvent("QUEST_" + PanelOrder[i-1] + "_OPEN_OFF");
                if(clearQuest != null && clearQuest.IsClear) {
                    if(clearQuest.order == PanelOrder[i - 1]) {
                        go.fsm.SendEvent("QUEST_" + PanelOrder[i - 1] + "_OPEN");
                    }
                }

                go.transform.SetParent(container, false);
                // Every tap closes the popup first. It then goes to the clear flow, the tapped
                // quest's detail, or back to idle.
                go.Init((info) => {
                    Close();
                    if(clearQuest != null && clearQuest.IsClear) {
                        // Null when no beginner quest has the number newQuestOrder, which leads to
                        // the complete popup instead of a detail.
                        var quest = infos.Find(q => q.GetQuestNumber() == newQuestOrder);

                        // Marks this cell as New and returns the FSM to idle; it runs at the end
                        // of either branch of endAction.
                        Action goIdle = () => {
                            go.SetQuestStatus(QuestModel.Status.New, true);
                            fsm.GoIdle();
                        };

                        ApplicationMonoBehaviour<QuestManager>.Instance.ShowQuestClearPopup(clearQuest, () => {
                            var endAction = new Action(() => {
                                if(quest != null) {
                                    CoroutineAction.Instance.New(() => {
                                        ApplicationMonoBehaviour<QuestManager>.Instance.ShowDetail(quest, () => {
                                            imgFinger.enabled = true;
                                            goIdle();
                                        });
                                    });
                                } else {
                                    ApplicationMonoBehaviour<QuestManager>.Instance.ShowWelcomeQuestCompletePopup(goIdle);
                                }
                            });

                            //  チュートリアルストーリー画面出さないと
                            var currentStory = ApplicationMonoBehaviour<TutorialStoryManager>.Instance.CurrentStory;
                            var stories = Selririx.Framework.ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetStory();
                            {
                                // The current story is reused only if it belongs to the cleared
                                // quest. Otherwise the server stories are searched by quest
                                // number.
                                if(currentStory == null || currentStory.QuestId != clearQuest.GetQuestNumber()) {
                                    currentStory = stories.Find(a => a.QuestId == clearQuest.GetQuestNumber());
                                }
                            }

                            if(currentStory == null) {
                                endAction(); //ストーリーデータが存在しない場合.
                                return;
                            }

                            // The last package's messages play only if it differs from the current
                            // package and has messages. Both the error and finish callbacks run
                            // endAction, so the flow goes on either way.
                            if(currentStory.GetCurrentPackage() != currentStory.GetLastPackage() && currentStory.GetLastPackage().HasMessage) {
                                TutorialMessageManager.Instance.Init(currentStory.GetLastPackage().Messages, (error) => {
                                    endAction();
                                }, () => {
                                    endAction();
                                }, true);
                            }
                            else {
                                endAction(); //ストーリーなしでベルチェ移動した場合.
                            }
                        });


                    } else if(info != null) {
                        ApplicationMonoBehaviour<QuestManager>.Instance.ShowDetail(info, () => {
                            fsm.GoIdle();
                        });
                    } else {
                        fsm.GoIdle();
                    }
                })
                .SetQuest(infos[i - 1])
                .SetQuestNameAlpha();
                go.fsm.SendEvent("QUEST_" + PanelOrder[i - 1] + "_OPEN_OFF");

                if(clearQuest != null && clearQuest.IsClear) {
                    // ベルコンプリ.
                } else {
                    // Cells open one after another with delays of 0, 0.5 and 1.0 seconds for i =
                    // 1, 2 and 3. This is skipped when a cleared quest is being shown.
                    go.AnimationOpen(0.5f * i - 0.5f);
                }
                listCell.Add(go);
            }

            // Runs only after every cell has been created and added to listCell.
            OnOpenProcess();

            yield return null;
        }

        /// <summary>
        /// Puts the blur back on the UI and runs the close callback. It then disposes the cells and
        /// buttons made in OnInit and destroys the popup.
        /// </summary>
        private void OnEnd() {
            PopupCover.Instance.blurTarget = BlurManager.State.UI;

            if(onClosedAction != null) {
                onClosedAction();
            }

            Dispose();
            
            Destroy(gameObject);
        }

        /// <summary>
        /// パネルを並べ終えたら開く. 詳細を出すクエストがあれば出す
        /// </summary>
        private void OnOpenProcess() {
            if(showQuest != null) {
                var quest = showQuest;
                // Cleared before the detail opens so the detail is shown only once.
                showQuest = null;
                ApplicationMonoBehaviour<QuestManager>.Instance.ShowDetail(quest, () => {
                    fsm.GoIdle();
                });
            }
            // The OPEN event is sent whether or not a detail popup was requested.
            Open();
        }

        private void Open() {
            fsm.SendEvent("OPEN");
        }

        private void Close() {
            fsm.SendEvent("CLOSE");
        }

        private void Dispose() {

            for(int i = 0; i < listCell.Count; i++) {
                listCell[i].Dispose();
            }

            btnAbout.Dispose();
            btnHeader.Dispose();
        }
	
    }
}
