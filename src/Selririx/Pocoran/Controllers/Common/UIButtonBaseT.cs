/*
 * Gives each button subclass its own type in callbacks. InvokeAction casts this to T and passes it
 * first to the single action delegate, then to every subscriber of OnClickedAsObservable.
 */
using System;
using UniRx;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// 押された時に自分の型(T)で知らせるボタンの基底
	/// </summary>
	public abstract class UIButtonBase<T> : UIButtonBase where T : UIButtonBase<T>
	{
		public Action<T> action;

		private readonly Subject<T> onClicked = new Subject<T>();

		/// <summary>押された時</summary>
		public IObservable<T> OnClickedAsObservable
		{
			get { return onClicked; }
		}

		protected override void InvokeAction()
		{
			T self = (T)this;
			if (action != null)
			{
				action(self);
			}
			onClicked.OnNext(self);
		}

		public override void SetBaseAction(Action<UIButtonBase> action)
		{
			if (action == null)
			{
				this.action = null;
				return;
			}
			// Wraps the base-typed delegate so it fits Action<T>. Passing null clears the action
			// but leaves the observable subscribers in place.
			this.action = button => action(button);
		}
	}
}
