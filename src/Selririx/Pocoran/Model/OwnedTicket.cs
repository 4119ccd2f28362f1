/*
 * Serializable owned gacha ticket. Its expiry is kept as a string field for Unity serialization
 * and mirrored into a nullable DateTime by the serialization callbacks. A null expiry means the
 * ticket never expires.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 所持しているガチャチケット(1枚ずつ)
	/// </summary>
	[Serializable]
	public class OwnedTicket : ISerializationCallbackReceiver
	{
		public long id;
		public long itemId;
		public string ticketType;
		public long displayOrder;

		[SerializeField]
		private string expiredAt;

		[JsonFx.Json.JsonName("expiredAt")]
		public DateTime? ExpiredAt { get; set; }

		public long OwnedGachaTicketId
		{
			get { return id; }
		}

		public ItemModel Master
		{
			// The master is looked up from the server master on every access, not stored.
			get { return ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(itemId); }
		}

		/// <summary>
		/// 無期限か
		/// </summary>
		public bool Indifinite
		{
			get { return !ExpiredAt.HasValue; }
		}

		public bool IsPeriod(DateTime now)
		{
			// The comparison is strict, so a ticket expiring exactly at now is already out of
			// period.
			return Indifinite || ExpiredAt.Value > now;
		}

		public void OnBeforeSerialize()
		{
			expiredAt = ValueUtils.DateTimeToString(ExpiredAt);
		}

		public void OnAfterDeserialize()
		{
			ExpiredAt = ValueUtils.ParseDateTimeOpt(expiredAt);
		}
	}
}
