/*
 * Contract for field objects that can be shown and hidden; it exposes observable appearance state
 * and whether appearing is allowed now.
 */
using UniRx;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// フィールドに出たり消えたりするもの
	/// </summary>
	public interface IAppearanceSwitchable
	{
		/// <summary>出ている最中か</summary>
		IReadOnlyReactiveProperty<bool> IsDuringAppearance { get; }

		/// <summary>今出せるか</summary>
		bool CanAppear { get; }

		void Appear();

		void Disappear();
	}
}
