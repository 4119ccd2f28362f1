/*
 * When the obstacle is removed, fades its sprite with DOTween to alphaValue over fadeDuration
 * seconds; by default that is 0.2 over 2.5 s.
 */
using UnityEngine;
using DG.Tweening;

namespace Selririx.Pocoran.Controllers
{
	public class FadeRemoveObstacleEffect : Controller.RemoveObstacleEffectBase
	{
		[SerializeField]
		private SpriteRenderer obstacleSprite;

		[SerializeField]
		private float alphaValue = 0.2f;

		[SerializeField]
		private float fadeDuration = 2.5f;

		public override void PlayDefaultEffect ()
		{
			obstacleSprite.DOFade(alphaValue,fadeDuration);
		}
	}
}
