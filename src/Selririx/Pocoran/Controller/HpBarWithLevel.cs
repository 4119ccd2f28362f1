/*
 * Binds an HP bar to a Mogura. The name is set once, HP text, slider and level text update on
 * every change, visibility and position follow IsAppearing, and the bar destroys itself when the
 * Mogura is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;
using UniRx;
using UniRx.Triggers;

namespace Selririx.Pocoran.Controller
{
	public class HpBarWithLevel : UIMonoBehaviour
	{
		[SerializeField]
		Text levelText;

		[SerializeField]
		Text hpText;

		[SerializeField]
		Text nameText;

		[SerializeField]
		Slider hpSlider;

		[SerializeField]
		string levelFormat;

		[SerializeField]
		CanvasGroup canvasGroup;

		[SerializeField]
		Vector3 offsetPos;

		public void Initialize(Mogura mogura)
		{
			// Name 
			nameText.text = mogura.Name;

			// HP

			mogura.HP.SubscribeWithState(mogura, (hp, m) => {
				var maxHp = m.GetMaxHpByCurrentLevel();

				hpText.text = string.Format("{0} / {1}", hp, maxHp);
				// Ratio of current HP to the maximum for the current level; for example, 30 of 120
				// gives 0.25.
				hpSlider.value = (float)hp / (float)maxHp;
			});


			// Level
			mogura.CurrentLevel.SubscribeWithState(levelText, (l, t) =>
			{
				t.text = string.Format(levelFormat, l);
			});

			// Position is set only at the moment of appearing, so the bar does not follow the
			// mogura while it is shown.
			mogura.IsAppearing.SubscribeWithState(mogura.transform, (isAppear, mt) =>
			{
				canvasGroup.interactable = isAppear;
				canvasGroup.blocksRaycasts = isAppear;

				if (isAppear)
				{
					canvasGroup.alpha = 1f;
					this.transform.position = mt.position + offsetPos;
				}
				else
				{
					canvasGroup.alpha = 0f;
				}
			});
			
			mogura.OnDestroyAsObservable().Subscribe(_ => {
				Destroy(gameObject);
			}).AddTo(gameObject);
			
		}
	}
}
