/*
 * Lets the local player join or leave the matching game whose id is entryGameId by interacting
 * with this object. Start looks the game up in MatchingGameSystem.Games. If it is not there yet,
 * Start waits for it to be added. PlayAction chooses between two flows. If the player is already
 * waiting, it offers to cancel the entry. Otherwise it positions the player, runs Validate (level,
 * worn item, then the first required item, with a shop detour), and asks for confirmation before
 * calling Entry. Each branch ends by calling Finish, which tells OnFinishAsObservable subscribers
 * that the action is over.
 */
using System;
using UniLinq;
using UniRx;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Outing;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

public class MatchingGameEntryController : NonTaskObjectBaseController
{
    [SerializeField]
    private int entryGameId;
    [SerializeField]
    private Collider2D tapCollider;
    [SerializeField]
    private bool showCurrentCount;
    [Multiline]
    [SerializeField]
    private string levelCapacitylertMessage = "レベル {0} からエントリできます";
    [Multiline]
    [SerializeField]
    private string wearItemAlertMessage = "対象アイテムを着用いただくとエントリできます。";
    [Multiline]
    [SerializeField]
    private string entryMessage = "エントリしますか?";
    [Multiline]
    [SerializeField]
    private string withCountMessage = "残り{0}個";
    [Multiline]
    [SerializeField]
    private string entryCancelMessage = "エントリをキャンセルしますか?";
    [Multiline]
    [SerializeField]
    private string entryFailMessage="混み合っております。";
    /// <summary>
    /// Created lazily by OnFinishAsObservable, so Finish emits nothing unless something subscribed
    /// beforehand.
    /// </summary>
    private Subject<NonTaskObjectBaseController> onFinish;
    private MatchingGameSystem _entryGame;
    /// <summary>
    /// False until the game has been resolved and initialized, and while the local player is
    /// already playing. A player who is only waiting still passes, and PlayAction turns that case
    /// into a cancel prompt.
    /// </summary>
    public bool CanEntry
    {
        get { return _entryGame != null && _entryGame.Initialized && !_entryGame.IsPlayingMyPlayer; }
    }

    public override bool IsSceneObject
    {
        get { return false; }
    }

    public override bool Cancellation
    {
        get { return false; }
    }

    public override IObservable<NonTaskObjectBaseController> OnFinishAsObservable
    {
        get { return onFinish ?? (onFinish = new Subject<NonTaskObjectBaseController>()); }
    }

    void Start()
    {
        //もぐたたきのゲームを取得
        var games = MatchingGameSystem.Games;
        if (games.ContainsKey(entryGameId))
        {
            _entryGame=games[entryGameId];
        }
        else
        {
            // The game is not registered yet, so _entryGame stays null (and CanEntry false) until
            // an entry with this key is added to the dictionary.
            games.ObserveAdd().Subscribe((each) =>
            {
                if (each.Key == entryGameId)
                {
                    _entryGame = each.Value;
                }
            });
        }
    }

    public override void PlayAction(
        OutingPlayerController player,
        ParticipationInfo participationInfo)
    {
        // Covers an unresolved game, an uninitialized game and a player already in play, all with
        // the same failure alert.
        if (!CanEntry)
        {
            AlertManager.Instance.ShowAlert(entryFailMessage);
            Finish();
            return;
        }

        // A second tap while queued can only cancel the entry, so repeated taps cannot enter
        // twice.
        if (_entryGame.IsWaitingMyPlayer)
        {
            //待機中なので連打防止
            PopupManager.Instance.CreateBasicPopup(
                entryCancelMessage,
                Finish,
                new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, Finish),
                new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () =>
                {
                    // The brain's state machine is returned to idle before the game is cancelled
                    // and the action finished.
                    OutingBrain.Instance.fsm.GoIdle();
                    _entryGame.Cancel();
                    Finish();
                }));
        }
        else
        {
            //エントリ用のポジションを作る
            ConfigurePlayerPositionAndDirection(player, participationInfo);
            // The result may arrive later, after the shop has closed, so the confirmation popup is
            // built inside the callback rather than after this call.
            Validate((result) =>
            {
                if (!result)
                {
                    Finish();
                }
                else
                {
                    var message = entryMessage;
                    // Only the first required item is counted. For example, with 3 owned,
                    // withCountMessage becomes its text with 3 in place of {0}, and this is
                    // appended to entryMessage.
                    if (showCurrentCount)
                    {
                        var requirement = _entryGame.GetRequirement();
                        if (requirement != null)
                        {
                            if (!requirement.requiredItems.IsNullOrEmpty())
                            {
                                var requiredItem = requirement.requiredItems[0];
                                var countMessage = string.Format(withCountMessage,OwnedItemManager.Instance.GetCommodityItemCount(requiredItem.itemId));
                                message = message + countMessage;
                            }
                        }
                    }

                    PopupManager.Instance.CreateBasicPopup(
                        message,
                        Finish,
                        new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, Finish),
                        new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () =>
                        {
                            OutingBrain.Instance.fsm.GoIdle();
                            // Entry reports false when the game rejects the player, which reuses
                            // the failure alert. Finish runs either way.
                            var entry = _entryGame.Entry();
                            if (!entry)
                            {
                                AlertManager.Instance.ShowAlert(entryFailMessage);
                            }
                            Finish();
                        }));
                }
            });
        }
    }

    /// <summary>
    /// Chooses the action point nearest the local player, or nearest worldPos when there is no
    /// player controller. Only points whose indices appear as JoinIndex in ParticipationInfoList
    /// are considered.
    /// </summary>
    public override void SetCurrentActionPoint(Vector3 worldPos)
    {
        var player = OutingPlayerManager.Instance.PlayerController;
        actionPoints.SetCurrentByNearest(
            player != null ? player.CurrentPosition : worldPos,
            ParticipationInfoList.Select(x => x.JoinIndex).ToArray());
    }

    private void Finish()
    {
        if (onFinish != null)
        {
            onFinish.OnNext(this);
        }
    }

    /// <summary>
    /// Checks run in order: level, worn item, then the first required item. The first failing check
    /// shows its alert and reports false. A null requirement, or one with no required items after
    /// the first two checks, reports true.
    /// </summary>
    private void Validate(Action<bool> result)
    {
        var requirement = _entryGame.GetRequirement();
        //全ての条件を満たしているか
        if (requirement == null)
        {
            result(true);
        }
        else
        {
            if (!requirement.IsLevelEnough())
            {
                var levelCapacitylert = string.Format(levelCapacitylertMessage, requirement.levelCapacity);
                AlertManager.Instance.ShowAlert(levelCapacitylert);
                result(false);
                return;
            }

            if (!requirement.IsWearItemEquiped(false))
            {
                AlertManager.Instance.ShowAlert(wearItemAlertMessage);
                result(false);
                return;
            }

            if (!requirement.requiredItems.IsNullOrEmpty())
            {
                var requiredItem = requirement.requiredItems[0];
                ConfirmRequirementItem(requiredItem, result);
            }
            else
            {
                result(true);
            }
        }
    }

    /// <summary>
    /// If one unit of the item can't be bought, the shop opens for it. The close callback re-checks
    /// the item. On success it re-enters this method, which now takes the else branch and reports
    /// true. Otherwise it reports false. The other callback shows a shortage alert and reports
    /// false.
    /// </summary>
    private void ConfirmRequirementItem(RequiredItem item, Action<bool> result)
    {
        //チェック
        if (!item.IsBuyable(1))
        {
            OutingBrain.Instance.outingShopController.Show(item.itemId, () =>
            {
                OutingBrain.Instance.fsm.GoIdle();
                if (item.IsBuyable(1))
                {
                    //再度チェック
                    ConfirmRequirementItem(item, result);
                }
                else
                {
                    result(false);
                }
            }, () =>
            {
                OutingBrain.Instance.fsm.GoIdle();
                AlertManager.Instance.ShowAlert("必要なアイテムが足りません");
                result(false);
            });
        }
        else
        {
            result(true);
        }
    }
}
