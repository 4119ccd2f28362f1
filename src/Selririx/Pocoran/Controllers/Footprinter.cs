/*
 * When Start runs, a coroutine waits until OutingPlayerManager has a player controller, then
 * creates one footprint instance from the prefab and binds it to that player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UniRx;

using Selririx.Pocoran.Managers.Outing;

namespace Selririx.Pocoran.Controllers
{

// フットプリントを生成・更新させる
public class Footprinter : Selririx.Framework.CustomMonoBehaviour
{
    [SerializeField]
    private IFootPrint footPrintPrefab;
    public OutingPlayerController Player => Selririx.Framework.SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController;

    void Start()
    {
        StartCoroutine(InnerInit());
    }

    IEnumerator InnerInit()
    {
        // playerControllerが取得できる状態になるまで待つ
        yield return new WaitUntil(() => Selririx.Framework.SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController != null);

        // Only one footprint effect is created per Footprinter.
        var footPrint = GameObject.Instantiate(footPrintPrefab);
        footPrint.Initialize(Player);
    }
}
}
