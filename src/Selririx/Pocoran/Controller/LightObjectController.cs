/*
 * Shows a named sprite from LightSystemController's sprite sheet. Start disables the component
 * when no LightSystem object exists. Otherwise a coroutine polls until the sprite is loaded, then
 * applies the mode's material and sorting order.
 */
using System;
using Selririx.Framework;
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using UniRx;

namespace Selririx.Pocoran.Controller
{
	[RequireComponent (typeof(SpriteRenderer))]
	public class LightObjectController : CustomMonoBehaviour
	{
		static LightObjectController()
		{
		}

		SpriteRenderer _renderer;
		public string spriteName;

		public Mode mode = Mode.Normal;

		public static System.IObservable<AssetBundle> loadMaterial;

		#region Properties
		/// <summary>
		/// The first access fixes the sorting layer and sets an order from the current mode.
		/// Refresh sets the order again.
		/// </summary>
		public SpriteRenderer Renderer {
			get {
				if (_renderer == null) {
					_renderer = GetComponent<SpriteRenderer> ();
					_renderer.sortingLayerName = "world_ui_low";
					_renderer.sortingOrder = IsNormal ? -98 : -97;
				}
				return _renderer;
			}
		}

		public bool IsNormal {
			get {
				return mode == Mode.Normal;
			}
		}

		public enum Mode
		{
			Normal = 0,
			AddColor = 1
		}
		#endregion

		bool isConnect;
		float time = 0f;




		#region MonoBehaviour
		void Start() {
			if (GameObject.Find(LightSystemController.ObjectName) == null)
			{
				Renderer.enabled = false;
				enabled = false;
			}
			else
			{
				Renderer.enabled = true;
				StartCoroutine (LayzyRefresh());
			}
		}
		#endregion

		IEnumerator LayzyRefresh()
		{
			// The counter runs from 60 down to 0, giving up to 61 tries 0.3 s apart, about 18 s in
			// all.
			long retry = 60;
			// The sprite is cleared first so no stale sprite shows while waiting.
			Renderer.sprite = null;
			yield return null;
			do
			{
				var isDone = Refresh();
				if (isDone)
				{
					yield break;
				}
				yield return new WaitForSeconds(0.3f);
				retry--;
			} while (retry >= 0);
		}

		/// <summary>
		/// Returns true when done. This includes the case where LightSystem has vanished and the
		/// component disables itself, which ends the retries.
		/// </summary>
		bool Refresh()
		{
			if (GameObject.Find(LightSystemController.ObjectName) != null)
			{
				var sprite = SingletonMonoBehaviour<LightSystemController>.Instance.GetSprite(spriteName);
				if (sprite == null)
				{
					return false;
				}

				Renderer.sprite = sprite;
				if (IsNormal)
				{
					Renderer.material = SingletonMonoBehaviour<LightSystemController>.Instance.defaultMaterial;
					Renderer.sortingOrder = -98;
				}
				else
				{
					Renderer.material = SingletonMonoBehaviour<LightSystemController>.Instance.addMaterial;
					Renderer.sortingOrder = -97;
				}
			}
			else
			{
				enabled = false;
			}

			return true;
		}
	}
}
