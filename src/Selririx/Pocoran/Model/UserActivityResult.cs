/*
 * Serializable activity result holding status gains, obtained commodities and obtained gifts; both
 * lists start out empty.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 訪問・水まき・自然物の撤去などで手に入ったもの
	/// </summary>
	[Serializable]
	public class UserActivityResult
	{
		public StatusGain statusGain;
		public List<OwnedCommodity> obtainedCommodity = new List<OwnedCommodity>();
		public List<ObtainedGift> obtainedGift = new List<ObtainedGift>();
	}
}
