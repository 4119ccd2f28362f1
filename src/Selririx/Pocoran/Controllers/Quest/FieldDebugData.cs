/*
 * Serializable holder for debug values shown for the field: version, user, time, memory and master
 * client.
 */
using System;

namespace Selririx.Pocoran.Controllers.Quest {

	/// <summary>
	/// フィールドのデバッグ表示・保存内容 (公開フィールドがそのまま入力欄になる)
	/// </summary>
	[Serializable]
	public class FieldDebugData {

		public string Version;

		public long UserId;

		public string NowTime;

		public string UsedMemory;

		public string MasterClient;
	}
}
