using UnityEngine;
using System;
using Selririx.Pocoran.Controllers;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// ジェスチャーのコマンド (AssetBundle 内の "_command_asset")
	/// </summary>
	public abstract class GestureCommand : ScriptableObject
	{
		/// <summary>
		/// プレーヤーにジェスチャーを実行させる. 終わったら onCompleted を呼ぶ
		/// </summary>
		public abstract void Execute(OutingPlayerController executePlayer, Action onCompleted);

		/// <summary>
		/// 実行中に別のコマンドが実行された. 既定では実行を続ける
		/// </summary>
		public virtual void OnOtherExecute(OutingPlayerController executePlayer, GestureCommand other)
		{
			return;
		}

		/// <summary>
		/// ジェスチャー終了時の後始末. 既定では戻すものはない
		/// </summary>
		public virtual void OnCompletedEffects(OutingPlayerController executePlayer)
		{
			return;
		}

		/// <summary>
		/// Subclasses of T also match, because the check uses is.
		/// </summary>
		public bool IsMatchType<T>() where T : GestureCommand
		{
			return this is T;
		}

		/// <summary>
		/// True if this command is of either type, subclasses included.
		/// </summary>
		public bool IsMatchType<T1, T2>() where T1 : GestureCommand where T2 : GestureCommand
		{
			return this is T1 || this is T2;
		}
	}
}
