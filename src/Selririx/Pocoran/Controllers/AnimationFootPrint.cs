/*
 * Every interval seconds while the player is moving, the next prefab in animationPrefabs is
 * spawned at the manekin placement node and destroyed after animationDuration seconds. The
 * subscription is tied to this component's lifetime.
 */
using System.Collections.Generic;
using UnityEngine;

using UniRx;
using DG.Tweening;

using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Controllers
{
// フットプリント（アニメーション）
public class AnimationFootPrint : IFootPrint
{
    [SerializeField]
    List<GameObject> animationPrefabs;

    private OutingPlayerController _player;
    public OutingPlayerController Player => _player;

    [SerializeField]
    float interval = 0.3f;

    [SerializeField]
    float animationDuration = 2f;

    private int objIdx = 0;

    public override void Initialize(OutingPlayerController player){
        _player = player;
        Observable.Interval(System.TimeSpan.FromSeconds(interval))
            .Where(i => Player != null && Player.IsMoving)
            .Subscribe(i => {
                // Pre-increment then wrap: with 3 prefabs the spawns use indices 1, 2, 0, 1, so
                // the first spawn uses index 1.
                objIdx = (int)Mathf.Repeat(++objIdx, animationPrefabs.Count);
                var prefab = animationPrefabs[objIdx];
                var obj = GameObject.Instantiate(prefab);

                obj.transform.position = Player.manekinPlacementNode.transform.position;

                GameObject.Destroy(obj, animationDuration);
            }).AddTo(this);

    }

}
}
