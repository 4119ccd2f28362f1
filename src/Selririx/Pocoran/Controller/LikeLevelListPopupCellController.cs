/*
 * Fills one row of a like-level list popup. It loads the row's icon and background sprites from
 * asset bundles and writes the prizes one per line. It also shows the like-count threshold. Both
 * load subscriptions are tied to the row's GameObject, so destroying the row ends them.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Selririx.Pocoran.Model;
using Selririx.Framework;
using Selririx.Pocoran.Utils;
using UniRx;
using Selririx.Pocoran.Managers;
using UN = UnityEngine;

namespace Selririx.Pocoran.Controller
{
	public class LikeLevelListPopupCellController : MonoBehaviour
	{
		[SerializeField]
		private Text presentText;

		[SerializeField]
		private Image levelIconImage;

		[SerializeField]
		private Image backgroundImage;

		[SerializeField]
		private LikeLevelModel likeLevelModel;

		[SerializeField]
		private Text thresholdText;

		public LikeLevelListPopupCellController()
		{
		}

		public void Init(LikeLevelModel likeLevelModel)
		{
			this.likeLevelModel = likeLevelModel;
			this.presentText.text = string.Empty;
			// Reading Length later requires prizes to be non-null.
			LikeLevelPrize[] prizes = likeLevelModel.prizes;
			DisposableExtensions.AddTo(SingletonMonoBehaviour<SingleAssetBundleManager>.Instance.Load<Sprite>(likeLevelModel.RankListCellAassetBundleName, true).Subscribe(delegate(Sprite sprite)
			{
				this.levelIconImage.sprite = sprite;
				this.levelIconImage.enabled = true;
			}), base.gameObject);
			DisposableExtensions.AddTo(SingletonMonoBehaviour<SingleAssetBundleManager>.Instance.Load<Sprite>(likeLevelModel.RankListCellBgAassetBundleName, true).Subscribe(delegate(Sprite sprite)
			{
				this.backgroundImage.sprite = sprite;
				this.backgroundImage.enabled = true;
			}), base.gameObject);
			string empty = string.Empty;
			// An empty prize array shows fixed fallback text instead of a blank field.
			if (prizes.Length > 0)
			{
				// A newline goes before every prize but the first, so the text has no trailing
				// newline.
				for (int i = 0; i < prizes.Length; i++)
				{
					if (i != 0)
					{
						empty += "\n";
					}
					empty += this.CreatePrizeText(prizes[i]);
				}
			}
			else
			{
				empty = "(ありません)";
			}
			this.presentText.text = empty;
			// With likeCount 12345 and a culture that groups with commas, this gives "12,345〜".
			this.thresholdText.text = string.Format("{0:#,0}〜", likeLevelModel.likeCount);
		}

		/// <summary>
		/// Item prizes use the item's name; Diamond and Candy use fixed words. For Diamond with
		/// quantity 100 the result is "ダイヤ x 100". Any other kind yields just " x " and the
		/// quantity.
		/// </summary>
		private string CreatePrizeText(LikeLevelPrize prize)
		{
			string text = string.Empty;
			switch (prize.Kind)
			{
			case LikeLevelPrize.PrizeKind.Item:
			{
				ItemModel master = prize.Master;
				// An item prize with no master returns an empty string without a quantity, which
				// leaves a blank line in the list.
				if (master == null)
				{
					return string.Empty;
				}
				text = master.GetItemName();
				break;
			}
			case LikeLevelPrize.PrizeKind.Diamond:
				text = "ダイヤ";
				break;
			case LikeLevelPrize.PrizeKind.Candy:
				text = "キャンディ";
				break;
			}
			return text + " x " + prize.quantity;
		}
	}
}
