/*
 * Serializable master row pairing an effect id and name with a color, which is white by default.
 */
using System;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 時間帯ごとの光の演出(色)
	/// </summary>
	[Serializable]
	public class LightEffectMasterData
	{
		public long effectId;
		public string name;
		public Color color = Color.white;
	}
}
