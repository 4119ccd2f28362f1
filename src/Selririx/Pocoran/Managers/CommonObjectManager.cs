/*
 * Gathers the app-wide managers in one object. Awake fills each reference that the prefab left
 * empty: it reuses an instance already in the scene, or else instantiates the Resources prefab
 * named after the type.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using UnityEngine;

namespace Selririx.Pocoran.Managers
{
	/// <summary>
	/// アプリ全体で使う共通オブジェクトを持つ. 起動時に一度作られ、シーンを切り替えても残る
	/// </summary>
	public class CommonObjectManager : ApplicationMonoBehaviour<CommonObjectManager>
	{
		public SceneManager sceneManager;
		public PopupManager popupManager;
		public PopupCover popupCover;
		public ApiLoadingManager apiLoadingManager;
		public AlertManager alertManager;
		public DateTimeManager dateTimeManager;

		protected override void Awake()
		{
			base.Awake();
			// プレハブに無いものはそれぞれのプレハブからここで作る
			if (sceneManager == null) sceneManager = Create<SceneManager>();
			if (popupManager == null) popupManager = Create<PopupManager>();
			if (popupCover == null) popupCover = Create<PopupCover>();
			if (apiLoadingManager == null) apiLoadingManager = Create<ApiLoadingManager>();
			if (alertManager == null) alertManager = Create<AlertManager>();
			if (dateTimeManager == null) dateTimeManager = Create<DateTimeManager>();
		}

		private T Create<T>() where T : MonoBehaviour
		{
			T found = FindObjectOfType<T>();
			// New instances are parented under this object's transform. The Resources path is the
			// bare class name, so each prefab must be named after its component type.
			return found != null ? found : Instantiate(Resources.Load<T>(typeof(T).Name), transform);
		}
	}
}
