/*
 * Wires every UnityAnimation under this object, inactive ones included. A tap while idle switches
 * to busy, plays that animation and returns to idle when it ends.
 */
using System;
using UniRx;
using UniRx.Triggers;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// フィールドの眺めるだけのもの(看板・飾り)の集まり. 待機中にタップすると、その動きを再生する間は忙しくする
	/// </summary>
	public class ViewObjectGroupController : CustomMonoBehaviour
	{
		/// <summary>子のアニメに、待機中のタップで再生する動作を付ける</summary>
		public void Initialize(Func<bool> isIdle, Action goBusy, Action goIdle)
		{
			foreach (UnityAnimation view in GetComponentsInChildren<UnityAnimation>(true))
			{
				UnityAnimation target = view;
				GetOrAddComponent<ObservablePointerClickTrigger>(target.gameObject)
					.OnPointerClickAsObservable()
					.Where(_ => isIdle())
					.Subscribe(_ =>
					{
						goBusy();
						target.Play(goIdle);
					})
					.AddTo(target);
			}
		}
	}
}
