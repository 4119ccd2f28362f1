/*
 * Builds a row of trophy icons under a layout group, one new GameObject per trophy, each with an
 * Image hidden until its sprite arrives from the asset bundle manager.
 */
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class TrophyUIController : UIMonoBehaviour
	{
		[SerializeField]
		private LayoutGroup layoutGroup;

		public void CreateTrophyIcon(UserTrophy[] trophies, bool hasMin = false, int min = 4)
		{
			// min acts as a cap: with hasMin, 6 trophies and min 4, only the first 4 get icons.
			int num = hasMin ? Mathf.Min(trophies.Length, min) : trophies.Length;
			for (int i = 0; i < num; i++)
			{
				UserTrophy info = trophies[i];
				GameObject gameObject = new GameObject(info.name);
				Image image = gameObject.AddComponent<Image>();
				image.enabled = false;
				gameObject.transform.SetParent(this.layoutGroup.transform);
				gameObject.transform.localScale = Vector3.one;
				// The load is tied to this object's lifetime, so a sprite arriving after
				// destruction is not applied. When it arrives, the image is enabled and keeps its
				// aspect ratio.
				SingletonMonoBehaviour<SingleAssetBundleManager>.Instance.Load<Sprite>(info.bundleId, false).SubscribeWithState(image, delegate(Sprite s, Image icon)
				{
					icon.sprite = s;
					icon.enabled = true;
					icon.preserveAspect = true;
				}).AddTo(base.gameObject);
			}
		}

		public float GetPreferredHeight()
		{
			return this.layoutGroup.preferredHeight;
		}
	}
}
