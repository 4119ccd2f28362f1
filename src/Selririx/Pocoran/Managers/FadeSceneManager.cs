/*
 * Singleton component holding a black texture, a fade alpha and a flag marking whether fading is
 * underway.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Managers
{
	public class FadeSceneManager : SingletonMonoBehaviour<FadeSceneManager>
	{
		private Texture2D blackTexture;
		private float fadeAlpha;
		private bool isFading;
	}
}
