using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;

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
			// プレハブに無いものはここで作る
			if (sceneManager == null) sceneManager = SceneManager.Instance;
			if (popupManager == null) popupManager = PopupManager.Instance;
			if (popupCover == null) popupCover = PopupCover.Instance;
			if (apiLoadingManager == null) apiLoadingManager = ApiLoadingManager.Instance;
			if (alertManager == null) alertManager = AlertManager.Instance;
			if (dateTimeManager == null) dateTimeManager = DateTimeManager.Instance;
		}
	}
}
