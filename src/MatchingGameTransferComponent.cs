/*
 * Moves player avatars between fixed spots as they join or leave a matching game, driven by the
 * entry and playing lists of the assigned MatchingGameSystem. Start wires four subscriptions.
 * Joining the entry list sends a player to the entry start point, and leaving it before the game
 * starts sends them to the cancel point. Joining and leaving the playing list sends them to the
 * game start and end points. When the moved player is the local user and focusing is on, the
 * camera also moves to the same point over 0.5 seconds.
 */
using System;
using UnityEngine;
using UniRx;
using System.Linq;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.UI;
using Selririx.Pocoran.Util;
using ExitGames.Client.Photon;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Controllers.Common;

public class MatchingGameTransferComponent : CustomMonoBehaviour
{
    [SerializeField]
    private MatchingGameSystem _matchingGameSystem;

    [SerializeField]
    private Vector3 entryStartPos;

    [SerializeField]
    private Vector3 entryEndPos;

    [SerializeField]
    private Vector3 gameStartPos;

    [SerializeField]
    private Vector3 gameEndPos;

    [SerializeField]
    private bool isFocusCamera = true;

    void Start()
    {
        _matchingGameSystem.EntryPlayers.ObserveAdd().Subscribe(x =>
        {
            TransfrerEntryStartPos(x.Value);
        });

        // Pairs each entry add with the next removal of that same player, and Take(1) stops after
        // that single removal. TakeUntil ends the pairing once the game-start event fires, so a
        // player who leaves the entry list because the game began is not sent to the cancel point.
        _matchingGameSystem.EntryPlayers.ObserveAdd().SelectMany(x => _matchingGameSystem.EntryPlayers.ObserveRemove().Where(y => x.Value == y.Value).Take(1).TakeUntil(_matchingGameSystem.OnStartGameAsObservable))
            .Subscribe(x =>
        {
            TransferEntryCancelPos(x.Value);
        });

        _matchingGameSystem.PlayingPlayers.ObserveAdd().Subscribe(x =>
        {
            TransferGameStartPos(x.Value);
        });

        _matchingGameSystem.PlayingPlayers.ObserveRemove().Subscribe(x =>
        {
            TransferGameEndPos(x.Value);
        });
    }

    /// <summary>
    /// Null players are ignored. Every client's copy of the player is warped, but the camera
    /// follows only when the player's UserId is the local user's id.
    /// </summary>
    private void TransfrerEntryStartPos(OutingPlayerController player)
    {
        if (player == null)
        {
            return;
        }

        player.WarpManekin(entryStartPos);

        if (isFocusCamera && player.UserId == UserSettings.GetId())
        {
            SingletonMonoBehaviour<CameraMoveManager>.Instance.Move(entryStartPos, 0.5f);
        }
    }

    private void TransferEntryCancelPos(OutingPlayerController player)
    {
        if (player == null)
        {
            return;
        }

        player.WarpManekin(entryEndPos);

        if (isFocusCamera && player.UserId == UserSettings.GetId())
        {
            SingletonMonoBehaviour<CameraMoveManager>.Instance.Move(entryEndPos, 0.5f);
        }
    }

    /// <summary>
    /// Like the entry transfer, but for the player owned by this client it first clears the tapped
    /// object kind before warping.
    /// </summary>
    private void TransferGameStartPos(OutingPlayerController player)
    {
        if (player == null)
        {
            return;
        }

        if (player.photonView.isMine)
        {
            // 連続タッチの為にMissになることがあるので、
            // ここでPlayerのタッチのみ無効化
            SingletonMonoBehaviour<OutingBrain>.Instance.TapedObjectKind = TapObjectKind.None;
        }
        
        player.WarpManekin(gameStartPos);

        if (isFocusCamera && player.UserId == UserSettings.GetId())
        {
            SingletonMonoBehaviour<CameraMoveManager>.Instance.Move(gameStartPos, 0.5f);
        }
    }

    private void TransferGameEndPos(OutingPlayerController player)
    {
        if (player == null)
        {
            return;
        }
        
        if (player.photonView.isMine)
        {
            // 連続タッチの為にMissになることがあるので、
            // ここでPlayerのタッチのみ無効化
            SingletonMonoBehaviour<OutingBrain>.Instance.TapedObjectKind = TapObjectKind.None;
        }       

        player.WarpManekin(gameEndPos);

        if (isFocusCamera && player.UserId == UserSettings.GetId())
        {
            SingletonMonoBehaviour<CameraMoveManager>.Instance.Move(gameEndPos, 0.5f);
        }
    }
}
