/*
 * Shows a popup menu for one coordinate list item with lock/unlock and delete actions. Create
 * instantiates the prefab from Resources under a parent, then ShowMenu wires the buttons and fades
 * the window in. Any button press, including the background mask, destroys the menu.
 */
using DG.Tweening;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class CoordinateListItemOptionMenuController : MonoBehaviour
	{
		public const string PrefabPath = "Prefabs/Common/CoordinateAlbumListItemOptionMenu";

		[SerializeField]
		private CanvasGroup canvasGroup;

		[SerializeField]
		private UIImageButton lockBtn;

		[SerializeField]
		private GameObject lockMsgObj, releaseLockMsgObj;

		[SerializeField]
		private UIImageButton deleteBtn;

		[SerializeField]
		private Text deleteMsg;

		// 背景マスクボタン
		[SerializeField]
		private UIImageButton screenMask;
		
		/// <summary>
		/// Loads the prefab from PrefabPath on every call and places the copy at the parent's local
		/// origin at unit scale.
		/// </summary>
		public static CoordinateListItemOptionMenuController Create(GameObject parent)
		{
			var obj = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<CoordinateListItemOptionMenuController>(PrefabPath));
			var trans = obj.transform;
			
			trans.SetParent(parent.transform);
			trans.localPosition = Vector3.zero;
			trans.localScale = Vector3.one;

			return obj;
		}

		/// <summary>
		/// Every button, including the background mask, is enabled only while APIManager reports
		/// idle; the lock and delete buttons run their callback before destroying the menu.
		/// </summary>
		public void ShowMenu(CoordinateModel model, System.Action onLockPressed, System.Action onDeletePressed)
		{
			lockMsgObj.SetActive(!model.isLocked);
			releaseLockMsgObj.SetActive(model.isLocked);

			lockBtn.SetAction((_) =>
			{
				onLockPressed();
				DestroySelf();
			}, () => APIManager.Instance.IsIdle());

			deleteBtn.SetAction((_) =>
			{
				onDeletePressed();
				DestroySelf();
			}, () => APIManager.Instance.IsIdle());
			
			screenMask.gameObject.SetActive(true);
			screenMask.SetAction((_) =>
			{
				DestroySelf();
			}, () => APIManager.Instance.IsIdle());


			// A locked item cannot be deleted: the button component is disabled and its label
			// dimmed to 30% opacity.
			if (model.isLocked)
			{
				deleteBtn.btn.enabled = false;
				deleteMsg.SetColorA(0.3f);
			}

			ShowWindow();
		}

		private void ShowWindow()
		{
			// Starts fully transparent and fades to full opacity over 0.1 seconds.
			canvasGroup.alpha = 0;

			canvasGroup.DOFade(1, 0.1f).SetEase(Ease.OutCubic);
		}

		private void DestroySelf()
		{
			Destroy(gameObject);
		}

	}
}
