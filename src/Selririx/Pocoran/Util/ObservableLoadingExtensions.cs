/*
 * Adds a named loading indicator to an observable.
 */
using System;
using UniRx;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Util
{
	/// <summary>
	/// 通信の流れに読み込み表示を付ける
	/// </summary>
	public static class ObservableLoadingExtensions
	{
		/// <summary>
		/// 購読している間 id の名前で読み込み表示を出し、終わったら消す
		/// </summary>
		public static IObservable<T> ShowLoding<T>(this IObservable<T> source, string id)
		{
			// Show runs on each subscription and Hide runs in Finally, whether the stream
			// completes, errors or is disposed, so the indicator clears even on failure.
			return source
				.DoOnSubscribe(() => ApiLoadingManager.Instance.Show(id))
				.Finally(() => ApiLoadingManager.Instance.Hide(id));
		}
	}
}
