/*
 * Renders a quest's clear conditions and rewards, with a switch that expands or collapses the hint
 * list. Init copies hint texts and icon bundle names into private lists, fills pooled reward
 * cells, then shows everything instantly. Later toggles go through IsOpen and ShowHint, which
 * starts InnerShowHint to rebuild the text and icons, either at once or animated over half a
 * second. The isAnimation flag, set by ShowHint and cleared when InnerShowHint ends, drops toggles
 * that arrive mid-animation, and the switch label text doubles as the open state.
 */
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class QuestPopupDetailController : UIMonoBehaviour
	{
		public const string NormalText = "クリアの条件";

		public const string ClearText = "クリアしたクエスト";

		public const string OpenText = "クリア条件の詳細を見る";

		public const string CloseText = "クリア条件の詳細をとじる";

		public Text txtTop;

		public Text txtSwitch;

		public Text txtTerm;

		public RectTransform containerHintIcons;

		public RectTransform containerPresents;

		public UIImageButton btnSwitch;

		public UIImageItem iconPrefab;

		public QuestPresentCellController presentPrefab;

		/// <summary>
		/// Pooled hint icons and reward cells, grown on demand and reused by later Init calls.
		/// </summary>
		private List<UIImageItem> iconList = new List<UIImageItem>();

		private List<QuestPresentCellController> presentList = new List<QuestPresentCellController>();

		private List<string> hintList = new List<string>();

		/// <summary>
		/// Holds only hints that have an icon, so its indices can differ from hintList.
		/// </summary>
		private List<string> hintBundleNameList = new List<string>();

		private bool isAnimation;

		public void Init(QuestModel info, Func<bool> term)
		{
			List<QuestModel.Hint> hints = info.hints;
			List<QuestModel.Present> presents = info.presents;
			if (this.txtTerm != null)
			{
				this.txtTerm.supportRichText = true;
			}
			this.hintList.Clear();
			this.hintBundleNameList.Clear();
			for (int i = 0; i < hints.Count; i++)
			{
				QuestModel.Hint hint = hints[i];
				// "<br>" in hint text becomes a real line break.
				this.hintList.Add(hint.text.Replace("<br>", "\n"));
				if (!string.IsNullOrEmpty(hint.icon))
				{
					this.hintBundleNameList.Add(hint.icon);
				}
			}
			// Runs to the larger of the new and pooled counts so reward cells left from an earlier
			// quest are hidden.
			for (int j = 0; j < Mathf.Max(presents.Count, this.presentList.Count); j++)
			{
				QuestPresentCellController present = this.GetPresent(j);
				if (j < presents.Count)
				{
					present.gameObject.SetActive(true);
					present.Init(presents[j]);
				}
				else
				{
					present.gameObject.SetActive(false);
				}
			}
			if (this.btnSwitch != null)
			{
				this.btnSwitch.SetAction(delegate(UIImageButton _)
				{
					this.IsOpen = !this.IsOpen;
				}, term);
			}
			// Init starts fully expanded with no text animation.
			this.ShowHint(true, true);
		}

		public bool IsOpen
		{
			get
			{
				// The open state is read back from the label text, and with no label the view
				// counts as open.
				return this.txtSwitch == null || this.txtSwitch.text == "クリア条件の詳細をとじる";
			}
			set
			{
				if (value)
				{
					this.ShowHint(true, false);
				}
				else
				{
					this.ShowHint(false, false);
				}
			}
		}

		private void ShowHint(bool showAll, bool isInstant)
		{
			if (!this.isAnimation)
			{
				this.isAnimation = true;
				float num = 0.5f;
				if (this.txtSwitch != null)
				{
					this.txtSwitch.text = ((!showAll) ? "クリア条件の詳細を見る" : "クリア条件の詳細をとじる");
				}
				if (this.btnSwitch != null)
				{
					// The arrow turns to 180 degrees when expanded and back to 0 when collapsed,
					// over the same half second even on an instant show.
					ShortcutExtensions.DOLocalRotate(this.btnSwitch.imgButton.rectTransform, new Vector3(0f, 0f, (float)((!showAll) ? 0 : 180)), num, RotateMode.Fast);
				}
				// A negative time selects the instant path in InnerShowHint.
				base.StartCoroutine(this.InnerShowHint(showAll, (!isInstant) ? num : -1f));
			}
		}

		private IEnumerator InnerShowHint(bool showAll, float time)
		{
			if (this.txtSwitch != null)
			{
				this.txtSwitch.text = ((!showAll) ? OpenText : CloseText);
			}
			string resultText = string.Empty;
			for (int i = 0; i < this.hintList.Count; i++)
			{
				// Collapsed shows only the first hint and expanded joins all of them; hints A, B,
				// C give "A\nB\nC" expanded and "A" collapsed.
				if (i == 0 || showAll)
				{
					resultText += this.hintList[i];
				}
				if (showAll && i + 1 != this.hintList.Count)
				{
					resultText += "\n";
				}
			}
			if (time <= 0f)
			{
				if (this.txtTerm != null)
				{
					this.txtTerm.text = resultText;
				}
				int max = Mathf.Max(this.hintBundleNameList.Count, this.iconList.Count);
				for (int j = 0; j < max; j++)
				{
					UIImageItem icon = this.GetIcon(j);
					// Expanded shows every icon and collapsed keeps only the first, while pooled
					// icons beyond the current hints are hidden.
					if (showAll && j < this.hintBundleNameList.Count)
					{
						icon.gameObject.SetActive(true);
						icon.LoadFromAssetBundle(this.hintBundleNameList[j], false, null);
					}
					else if (!showAll && j == 0 && this.hintBundleNameList.Count > 0)
					{
						icon.gameObject.SetActive(true);
						icon.LoadFromAssetBundle(this.hintBundleNameList[j], false, null);
					}
					else
					{
						icon.gameObject.SetActive(false);
					}
				}
			}
			else
			{
				if (this.txtTerm != null)
				{
					// DOText reveals the text over the full duration.
					ShortcutExtensions46.DOText(this.txtTerm, resultText, time, true, ScrambleMode.None, null);
				}
				int count = this.hintBundleNameList.Count;
				// The duration is shared among icons, so 0.5 s with 2 icons gives 0.25 s steps;
				// with no icons neither loop below runs.
				float interval = time / count;
				if (showAll)
				{
					for (int k = 0; k < count; k++)
					{
						UIImageItem icon = this.GetIcon(k);
						icon.gameObject.SetActive(true);
						icon.LoadFromAssetBundle(this.hintBundleNameList[k], false, null);
						yield return new WaitForSeconds(interval);
					}
				}
				else
				{
					// Collapsing hides icons from the last down to index 1 with a wait before
					// each. With 3 icons: wait, hide 2, wait, hide 1, and the first icon stays
					// visible.
					for (int k = 0; k < count; k++)
					{
						if (k + 1 < count)
						{
							yield return new WaitForSeconds(interval);
							UIImageItem icon = this.GetIcon(count - (k + 1));
							icon.gameObject.SetActive(false);
						}
					}
				}
			}
			// Reached after the last step, so a new toggle is accepted only once the animation has
			// finished.
			this.isAnimation = false;
		}

		private UIImageItem GetIcon(int index)
		{
			// An index past the pool creates one new item and appends it, so it lands at the
			// requested index only when that index equals the pool size.
			if (index < this.iconList.Count)
			{
				return this.iconList[index];
			}
			UIImageItem uIImageItem = UnityEngine.Object.Instantiate<UIImageItem>(this.iconPrefab);
			if (this.containerHintIcons != null)
			{
				uIImageItem.transform.SetParent(this.containerHintIcons);
			}
			// Scale is reset after reparenting so the item is not resized by the container's
			// scale.
			uIImageItem.transform.localScale = Vector2.one;
			this.iconList.Add(uIImageItem);
			return uIImageItem;
		}

		private QuestPresentCellController GetPresent(int index)
		{
			if (index < this.presentList.Count)
			{
				return this.presentList[index];
			}
			QuestPresentCellController questPresentCellController = UnityEngine.Object.Instantiate<QuestPresentCellController>(this.presentPrefab);
			// Unlike icons, reward cells are parented to their container without a null check.
			questPresentCellController.transform.SetParent(this.containerPresents);
			questPresentCellController.transform.localScale = Vector2.one;
			this.presentList.Add(questPresentCellController);
			return questPresentCellController;
		}
	}
}
