/*
 * Polls the local player's position once a second and shows the button only while the player's
 * pivot is inside targetArea, hiding it again on exit. Clicking plays animationKey on that player,
 * but only when the player is standing and the motion on track 0 is not already one of the motions
 * listed for that key. HasKey makes that check against the master motion data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using UniRx;

using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Util;

/// <summary>
/// SceneAppPlayingArea内でのみ表示するアニメーションを再生するボタン。
/// </summary>
public class PlayingAreaAnimationButton : CustomMonoBehaviour
{
    /// <summary>
    /// 再生するキー
    /// </summary>
    [SerializeField]
    string animationKey;

    /// <summary>
    /// ボタンが含まれるキャンバス
    /// </summary>
    [SerializeField]
    Canvas buttonCanvas;

    /// <summary>
    /// ボタン
    /// </summary>
    [SerializeField]
    Button button;

    /// <summary>
    /// ボタンを表示するエリア
    /// </summary>
    [SerializeField]
    PlayingArea targetArea;

    void Start()
    {
        // Starts hidden, so the button appears only after the first poll finds the player inside
        // the area.
        button.gameObject.SetActive(false);

        // When no object carries the UICamera tag, the canvas keeps whatever worldCamera it
        // already had.
        var uiCamera = GameObject.FindWithTag("UICamera");
        if (uiCamera != null)
        {
            var camera = uiCamera.GetComponent<Camera>();
            buttonCanvas.worldCamera = camera;
        }

        // The poll skips ticks while no player controller exists. AddTo ends the subscription when
        // this GameObject is destroyed.
        Observable
            .Interval(TimeSpan.FromSeconds(1))
            .Where(_ => OutingPlayerManager.Instance.PlayerController != null)
            .Subscribe(_ => {
                var controller = OutingPlayerManager.Instance.PlayerController;
                var pivot = controller.Pivot;

                var isIn = targetArea.IsInArea(pivot.position);
                if (isIn && !button.gameObject.activeSelf)
                {
                    button.gameObject.SetActive(true);
                    // Clearing listeners before adding one leaves exactly one click handler. The
                    // handler keeps the controller captured at the moment the button was shown.
                    button.onClick.RemoveAllListeners();
                    button
                        .onClick
                        .AddListener(() =>
                        {
                            if (!controller.IsStand())
                            {
                                return;
                            }
                            // Reads the animation currently on track 0 so that a tap does not
                            // restart a motion the key already maps to.
                            var track = controller.SkeletonAnimation.state.GetCurrent(0);
                            if (!HasKey(animationKey, track.Animation.Name))
                            {
                                controller.SetAnimationKeySync(animationKey, true);
                            }
                        });
                }
                if (!isIn && gameObject.activeSelf && button != null)
                {
                    button.gameObject.SetActive(false);
                    button
                        .GetComponentInChildren<Button>()
                        .onClick
                        .RemoveAllListeners();
                }
            })
            .AddTo(gameObject);
    }

    /// <summary>
    /// 指定の名前の動き、指定のアニメーションキーでアニメーションを再生できるかどうかを判定し、結果を返す
    /// </summary>
    /// <param name="key">指定のキー</param>
    /// <param name="animationName">指定の動きの名前</param>
    /// <returns>指定の名前の動き、指定のアニメーションキーでアニメーションを再生できるなら真</returns>
    bool HasKey(string key, string animationName)
    {
        // Returns true on the first motion entry whose Motion equals animationName; an empty list
        // gives false.
        var data = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetManekinMotion(key);
        foreach (var d in data)
        {
            if (d.Motion == animationName)
            {
                return true;
            }
        }
        return false;
    }
}
