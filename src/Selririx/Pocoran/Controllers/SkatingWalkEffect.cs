/*
 * Attaches an animated walk effect to a player's pivot and keeps its sprites drawn in front of or
 * behind the player. Initialize must run first. It creates the animated object, sorts its sprite
 * renderers into front and back groups by name, and optionally ties their sorting order to the
 * player's. It then starts the animation, which EnableEffect and DisableEffect later play and
 * stop.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Selririx.Framework;
using UniRx;
using UniRx.Triggers;


namespace Selririx.Pocoran.Controllers
{
    /// <summary>
    /// スケートリンクでのプレイヤーのエフェクト
    /// プレイヤーの脚についてくる
    /// </summary>
    public class SkatingWalkEffect : CustomMonoBehaviour
    {
        public OutingPlayerController Player
        {
            get { return _player; }
        }
        
        public Animation RootAnimation
        {
            get { return _rootAnimation; }
        }

        [SerializeField]
        private GameObject walkEffectPrefab;
        [SerializeField]
        private bool IsAdjustSortingOrder = true;
        [SerializeField]
        private int frontRenderOrderOffset = 2;
        [SerializeField]
        private int backRenderOrderOffset = 0;
        
        private OutingPlayerController _player;
        private GameObject _walkEffect;
        private Animation _rootAnimation;

        private List<SpriteRenderer> _frontRenderers = new List<SpriteRenderer>();
        private List<SpriteRenderer> _backRenderers = new List<SpriteRenderer>();

        public void Initialize(OutingPlayerController player)
        {
            _player = player;

            // SetParent with false keeps the prefab's local transform, so it sits at the same
            // offset from each player's pivot.
            _walkEffect = Instantiate(walkEffectPrefab);
            _walkEffect.transform.SetParent(player.Pivot, false);
            _rootAnimation = _walkEffect.GetComponent<Animation>();

            var childRenderers = _rootAnimation.GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < childRenderers.Length; i++)
            {

                // Matching is case-insensitive. A name containing both words goes to the front
                // group, and a renderer matching neither keeps its own sorting order.
                if (childRenderers[i].name.ToUpper().Contains("FRONT"))
                {
                    _frontRenderers.Add(childRenderers[i]);
                }
                else if (childRenderers[i].name.ToUpper().Contains("BACK"))
                {
                    _backRenderers.Add(childRenderers[i]);
                }

            }

            if (IsAdjustSortingOrder)
            {
                // it is also effective when other player's sortingOrder changed.
                player.Pivot.ObserveEveryValueChanged(x => x.position)
                    .Subscribe(_ =>
                    {
                        var baseSortingOrder = player.GetSortingOrder();

                        for (int i = 0; i < _frontRenderers.Count; i++)
                        {
                            _frontRenderers[i].sortingOrder = frontRenderOrderOffset + baseSortingOrder;
                        }

                        for (int i = 0; i < _backRenderers.Count; i++)
                        {
                            _backRenderers[i].sortingOrder = backRenderOrderOffset + baseSortingOrder;
                        }
                    })
                    .AddTo(this);

            }

            _rootAnimation.Play();
        }

        public void EnableEffect()
        {
            _rootAnimation.Play();
        }

        public void DisableEffect()
        {
            _rootAnimation.Stop();
        }
        
    }
}
