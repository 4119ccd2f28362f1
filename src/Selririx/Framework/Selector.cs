using System;

namespace Selririx.Framework
{
	/// <summary>
	/// 開発ビルドでは TDebug、そうでなければ TRelease の型を選ぶ
	/// </summary>
	public static class Selector<TDebug, TRelease>
	{
		public static Type Selected
		{
			get { return UnityEngine.Debug.isDebugBuild ? typeof(TDebug) : typeof(TRelease); }
		}
	}
}
