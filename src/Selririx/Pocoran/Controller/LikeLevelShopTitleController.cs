/*
 * Fills a like-level title row with two sprites loaded from asset bundles named by the
 * LikeLevelModel. Each image stays hidden until its sprite arrives, and each load subscription is
 * bound to this GameObject's lifetime.
 */
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Framework;
using UniRx;

namespace Selririx.Pocoran.Controller
{
	public class LikeLevelShopTitleController : MonoBehaviour
	{
		[SerializeField] private Image levelIconImage;
		[SerializeField] private Image backgroundImage;

		public void SetLikeLevel(LikeLevelModel likeLevelModel)
		{
			//アセットバンドルから画像を読み込む.
			levelIconImage.enabled = false;
			// Hiding both images first keeps a reused row from showing the previous level's
			// sprites while the new ones load.
			backgroundImage.enabled = false;
			SingleAssetBundleManager.Instance.Load<Sprite>(likeLevelModel.ShopLabelAssetBundleName,true).Subscribe(sprite => {
				levelIconImage.sprite = sprite;
				levelIconImage.enabled = true;
			}).AddTo(gameObject);
			SingleAssetBundleManager.Instance.Load<Sprite>(likeLevelModel.RankListCellBgAassetBundleName,true).Subscribe(sprite => {
				backgroundImage.sprite = sprite;
				backgroundImage.enabled = true;
			}).AddTo(gameObject);

		}
	}
}
