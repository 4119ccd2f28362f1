/*
 * A serializable pair of a gift's item id and its attached message.
 */
using System;
using UnityEngine;

namespace Selririx.Pocoran.Model{
	[Serializable]
	public class ObtainedGift{
		public long itemId;
		public string message;
	}
}
