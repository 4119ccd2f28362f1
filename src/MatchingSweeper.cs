/*
 * Periodically pushes the local player out of areas they should not be in during a matching game.
 * Every intervalSecond seconds, a player who is playing but standing in the entrance area is
 * warped to pos1. A player who is not playing but stands in the playing area is warped to pos2.
 * Nothing is scheduled without a MatchingGameSystem on the same object, and each check is set up
 * only when its area is assigned. Both timers are tied to this game object through AddTo.
 */
using System;
using UnityEngine;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Util;

public class MatchingSweeper : CustomMonoBehaviour
{
    [SerializeField]
    private PlayingArea entranceArea;
    
    [SerializeField]
    private PlayingArea playingArea;
    
    [SerializeField]
    private Vector3 pos1;
    
    [SerializeField]
    private Vector3 pos2;
    
    private MatchingGameSystem matchingSystem;

    /// <summary>
    /// Seconds between checks. With the default of 5, a player can stand in the wrong area for up
    /// to five seconds before being moved.
    /// </summary>
    [SerializeField]
    private float intervalSecond = 5;

    // Start is called before the first frame update
    void Start()
    {
        matchingSystem = GetComponent<MatchingGameSystem>();
        if (matchingSystem == null)
        {
            return;
        }

        if (entranceArea != null)
        {
            Observable.Interval(TimeSpan.FromSeconds(intervalSecond)).Where(_ => NeedSweepOutOfEntrance())
                .Subscribe(_ =>
                {
                    var player = OutingPlayerManager.Instance.PlayerController;
                    if (player != null)
                    {
                        player.WarpManekin(pos1);
                    }
                }).AddTo(gameObject);
        }


        if (playingArea != null)
        {
            Observable.Interval(TimeSpan.FromSeconds(intervalSecond)).Where(_ => NeedSweepOutOfPlayingArea())
                .Subscribe(_ =>
                {
                    var player = OutingPlayerManager.Instance.PlayerController;
                    if (player != null)
                    {
                        player.WarpManekin(pos2);
                    }
                }).AddTo(gameObject);
        }
    }

    /// <summary>
    /// True only while the local player is in the game and their pivot is inside the entrance area.
    /// </summary>
    private bool NeedSweepOutOfEntrance()
    {
        var player = OutingPlayerManager.Instance.PlayerController;

        var isPlay = matchingSystem.IsPlayingMyPlayer;
        if (isPlay == false)
        {
            return false;
        }

        var isIn = entranceArea.IsInArea(player.Pivot.position);

        return isIn;
    }
    
    /// <summary>
    /// True only when the local player exists, is not in the game, and their pivot is inside the
    /// playing area.
    /// </summary>
    private bool NeedSweepOutOfPlayingArea()
    {
        var player = OutingPlayerManager.Instance.PlayerController;

        var isPlay = matchingSystem.IsPlayingMyPlayer;
        if (isPlay == true || player == null)
        {
            return false;
        }

        var isIn = playingArea.IsInArea(player.Pivot.position);

        return isIn;
    }
}
