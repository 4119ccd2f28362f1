/*
 * Applies an hour-of-day lighting effect to the scene's LightSwitchController and checks it again
 * every checkIntervalSecond seconds. Start first returns early when the Tutorial check is true. It
 * then prepares the sprite light kit's 1080×1920 render texture if it is not active yet, and
 * activates it unless the user was just created. Without a LightSystemController nothing further
 * happens. The effect is chosen by indexing the serialized table with the managed hour, or with
 * debugHour when that is enabled.
 */
using UnityEngine;
using System;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Prime31;

namespace Selririx.Pocoran.Controller
{
	public class DayTimer : CustomMonoBehaviour
	{
		[ SerializeField ]
		private float checkIntervalSecond = 120;

		[ SerializeField ]
		private LightEffectMasterData[] hour24LightEffects;

		[ SerializeField ]
		private bool useDebugHour;

		[ SerializeField ]
		private int debugHour;

		private LightEffectMasterData _currentEffect = null;

		#region event

		private void Start() {
			if ( Tutorial.Is( 101L, -1L, Tutorial.Operator.Equal ) ) {
				return;
			}

			var renderImage = GameObject.Find( "RenderImage" );

			var lightSystem = FindObjectOfType<LightSystemController>();

			if ( lightSystem != null ) {
				var spriteLightKitImageEffect = FindObjectOfType<SpriteLightKitImageEffect>();
				if ( spriteLightKitImageEffect != null && !spriteLightKitImageEffect.IsRenderImageActived ) {
					spriteLightKitImageEffect.CreateRenderTexture( lightSystem.RenderImage, 1080, 1920 );

					if ( ! SceneManager.Instance.IsJustUserCreated() ) {
						spriteLightKitImageEffect.ActiveRenderImage();
					}
				}
			}

			if ( lightSystem == null ) {
				return;
			}

			_currentEffect = this.GetCurrentLightEffect();
			lightSystem.GetComponent<LightSwitchController>().Change( _currentEffect );

			Observable.Interval( TimeSpan.FromSeconds( checkIntervalSecond ) ).Subscribe(
				_ => {
					var newEffect = this.GetCurrentLightEffect();
					// Comparing effect ids means Change is called only when the hour's effect
					// actually differs. A fallback that is returned repeatedly, always with id -1,
					// is therefore not reapplied.
					if ( _currentEffect.effectId == newEffect.effectId ) {
						return;
					}

					_currentEffect = newEffect;
					lightSystem.GetComponent<LightSwitchController>().Change( _currentEffect );
				}
			).AddTo( this.gameObject );
		}

		private LightEffectMasterData GetCurrentLightEffect() {
			var now = DateTimeManager.Instance.GetManagedTime();
			var hour = now.Hour;
			if ( this.useDebugHour ) {
				hour = this.debugHour;
			}

			LightEffectMasterData currentEffect = null;
			// Any exception from the lookup, such as a null table or an hour outside the table's
			// length, yields a plain white effect with id -1 instead of failing.
			try {
				currentEffect = this.hour24LightEffects[ hour ];
			} catch ( Exception e ) {
				var dummyLightEffectData = new LightEffectMasterData();
				dummyLightEffectData.effectId = -1L;
				dummyLightEffectData.name = "default";
				dummyLightEffectData.color = Color.white;
				currentEffect = dummyLightEffectData;
			}

			return currentEffect;
		}

		#endregion event
	}
}
