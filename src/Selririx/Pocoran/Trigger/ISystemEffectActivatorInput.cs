/*
 * Exposes an observable whose Unit events request activation.
 */
using UniRx;

namespace Selririx.Pocoran.Trigger
{
		/// <summary>
		/// システム演出開始の入力器.
		/// </summary>
		public interface ISystemEffectActivatorInput
		{
				System.IObservable<Unit> OnRequestTriggerAsObservable { get; }
		}
}
