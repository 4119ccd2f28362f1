using UniRx;

namespace Selririx.Pocoran.TaskObjectArchitecture.Interface
{
	/// <summary>
	/// 数を数える入力器 (進んだステップ数など)
	/// </summary>
	public interface ICountInput
	{
		/// <summary>
		/// Reactive, so listeners get each change and can also read the current value.
		/// </summary>
		IReadOnlyReactiveProperty<int> Count { get; }
	}
}
