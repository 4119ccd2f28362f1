/*
 * Serializable record carrying only an ID for one watering.
 */
using System;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// フレンドが自分の花壇にしてくれた水やり（まだ確認していないもの）
	/// </summary>
	[Serializable]
	public class Watering
	{
		public long id;
	}
}
