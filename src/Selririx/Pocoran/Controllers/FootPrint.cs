/*
 * Reuses a fixed pool of sprites as footprints. Every interval seconds while the player moves, the
 * next sprite is placed at the manekin node and turned along the path from the previous footprint.
 * It is then set to alpha and fades to zero after delay, before the pool wraps back to it.
 */
using System.Collections.Generic;
using UnityEngine;

using UniRx;
using DG.Tweening;

using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Controllers
{
// フットプリント
public class FootPrint : IFootPrint
{
    [SerializeField]
    List<SpriteRenderer> sprites;

    private OutingPlayerController _player;
    public OutingPlayerController Player => _player;

    [SerializeField]
    float interval = 0.3f;

    [SerializeField]
    float alpha = 0.2f;

    [SerializeField]
    float duration = 1f;

    [SerializeField]
    float delay = 0.5f;

    [SerializeField]
    Ease ease = Ease.Linear;

    private int spriteIdx = 0;

    public override void Initialize(OutingPlayerController player){
        _player = player;
        Observable.Interval(System.TimeSpan.FromSeconds(interval))
            .Where(i => Player != null && Player.IsMoving)
            .Subscribe(i => {
                // Pre-increment then wrap, as with 3 sprites giving 1, 2, 0, 1.
                spriteIdx = (int)Mathf.Repeat(++spriteIdx, sprites.Count);
                var sprite = sprites[spriteIdx];
                // The previous footprint wraps from index 0 to the last sprite.
                var preSprite = sprites[(spriteIdx <= 0 ? sprites.Count - 1 : spriteIdx - 1)];

                sprite.transform.position = Player.manekinPlacementNode.transform.position;

                var dx = preSprite.transform.position.x - sprite.transform.position.x;
                var dy = preSprite.transform.position.y - sprite.transform.position.y;
                // Angle of the vector from the new footprint to the previous one plus 90 degrees;
                // a previous footprint straight to the right (dy 0, dx positive) gives 90.
                var rotZ = 90f + Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
                sprite.transform.SetLocalRotationZ(rotZ);

                sprite.SetColorA(alpha);
                sprite.DOFade(0f, duration).SetDelay(delay).SetEase(ease);

            }).AddTo(this);

    }

}
}
