using System;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 閉じる演出を持つ UI
	/// </summary>
	public interface IClosable
	{
		/// <summary>閉じる. animation なら演出してから. 閉じ終わったら onClosed</summary>
		void Close(bool animation, Action onClosed);
	}
}
