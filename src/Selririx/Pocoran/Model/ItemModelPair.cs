/*
 * Available item that also carries the ID of a paired item. That ID starts at 0 unless the data
 * sets it.
 */
using System;

using UnityEngine;

using SQLite4Unity3d;
using JsonFx.Json;

using Selririx.Framework;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// Item model pair. Item・ガチャアイテム関連モデル
	/// </summary>
	[Serializable]
	public class ItemModelPair : ItemModelAvailable
	{
	    public long pairItemId = 0;

		public long GetPairItemId()
		{
			return pairItemId;
		}
	}
}
