/*
 * Serializable record of a gacha series that is also a RecordBase row keyed by seriesId. Unity
 * serializes the dates as the private strings startAt and endAt. The serialization callbacks
 * convert these to and from the StartAt and EndAt properties, which the period and NEW checks
 * compare with a time the caller supplies. Ticket, currency and catalog checks are handed to the
 * UserDataManager and ServerMasterManager singletons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Util;
using JsonFx.Json;
using SQLite4Unity3d;

namespace Selririx.Pocoran.Models
{
	[Serializable]
	public class GachaSeries : RecordBase, ISerializationCallbackReceiver
	{
		/// <summary>ガシャID</summary>
		[PrimaryKey]
		public Int64 seriesId;

		/// <summary>ガシャ名</summary>
		public String name;

		/// <summary>ガシャ説明</summary>
		public String description;

		/// <summary>ガシャ画像のURL</summary>
		public String imageUrl;

		/// <summary>開放条件（null可）</summary>
		public Requirement requirement;

		/// <summary>開催開始日時</summary>
		[SerializeField]
		private String startAt;

		/// <summary>開催終了日時</summary>
		[SerializeField]
		private String endAt;

		/// <summary>イベント遷移で表示する背景画像のURL</summary>
		public String backgroundImageUrl;

		/// <summary>優先表示タブ（他に販売されていなくても優先的にこのタブに表示して欲しいタブ）※現在は、「アバター」に表示したい場合のみ値を持つ想定（changeが指定される想定）</summary>
		public String priorityTab;

		/// <summary>モデル部屋定義のリスト</summary>
		public List<GachaModelRoom> modelRooms;

		/// <summary>人気順順位</summary>
		public Int64 salesRankOrder;

		/// <summary>ガシャカテゴリ</summary>
		public List<String> gachaCategories;

		/// <summary>開始日時</summary>
		[JsonName("startAt")]
		public DateTime StartAt { get; set; }

		/// <summary>終了日時</summary>
		[JsonName("endAt")]
		public DateTime EndAt { get; set; }

		/// <summary>NEWフラグ</summary>
		public Boolean IsNew(DateTime now)
		{
			TimeSpan	delta;
			delta = now - StartAt;
			// Days truncates, so a start 7 days 23 hours ago still counts and one 8 days ago does
			// not; a start in the future gives a negative span and also returns true.
			return delta.Days <= 7;
		}

		public Boolean IsModelRoomInit()
		{
			// A series with no model rooms counts as initialized.
			return modelRooms == null || modelRooms.TrueForAll(a => a.IsInit());
		}

		public void InitModelRoom(Action<System.Exception> onError)
		{
			if (!IsModelRoomInit())
			{
				// Rooms that are already initialized return at once from Init, so only the others
				// start loading.
				foreach (GachaModelRoom a in modelRooms)
				{
					a.Init(onError);
				}
			}
		}

		/// <summary>開催期間内か</summary>
		public Boolean IsPeriod(DateTime now)
		{
			// Both bounds are inclusive: a now equal to StartAt or EndAt is inside the period.
			if (StartAt > now)
			{
				return false;
			}
			if (EndAt < now)
			{
				return false;
			}
			return true;
		}

		/// <summary>開催開始済みか</summary>
		public Boolean IsStartPeriod(DateTime now)
		{
			if (StartAt > now)
			{
				return false;
			}
			return true;
		}

		/// <summary>ガシャチケットや課金通過による開放条件を満たしているか</summary>
		public Boolean IsRequireOK(DateTime now)
		{
			if (this.requirement == null)
			{
				return true;
			}

			// When a requirement exists, enough currency or a positive ticket count is enough on
			// its own.
			return IsDiamondEnable() || IsTicketEnable(now);
		}

		/// <summary>商品一覧取得</summary>
		public List<GachaSeriesCatalog> GetCatalog()
		{
			return ServerMasterManager.Instance.GetGachaSeriesCatalog(seriesId);
		}

		/// <summary>課金通貨が足りているか</summary>
		public Boolean IsDiamondEnable()
		{
			return this.requirement == null || UserDataManager.Instance.IsEnoughDiamond(this.requirement.diamond);
		}

		/// <summary>消費アイテムが足りているか</summary>
		public Boolean IsTicketEnable(DateTime now)
		{
			// Uses the user's ticket count at now, without reference to this series or its
			// requirement.
			return UserDataManager.Instance.GetTicketCount(now) > 0;
		}

		/// <summary> ガシャチケットが足りているか </summary>
		public Boolean IsCommonTicketEnable(DateTime now)
		{
			return UserDataManager.Instance.GetCommonTicketCount(now) > 0;
		}

		/// <summary> まとめガシャチケットが足りているか </summary>
		public Boolean IsNonDuplicateTicketEnable(DateTime now)
		{
			return UserDataManager.Instance.GetNonDuplicateTicketCount(now) > 0;
		}

		/// <summary>消費アイテムの所持数</summary>
		public Int32 GetTicketNum(DateTime now)
		{
			return UserDataManager.Instance.GetTicketCount(now);
		}


		/// <summary>有効なチケット所持リストを取得します</summary>
		public List<OwnedTicket> GetTicket(DateTime now)
		{
			return UserDataManager.Instance.GetTicket(now);
		}

		#region ISerializationCallbackReceiver

		/// <summary>
		/// Runs before Unity writes the object and keeps the string fields in step with the
		/// DateTime properties.
		/// </summary>
		public virtual void OnBeforeSerialize()
		{
			startAt = ValueUtils.DateTimeToString(StartAt);
			endAt = ValueUtils.DateTimeToString(EndAt);
		}

		public virtual void OnAfterDeserialize()
		{
			StartAt = ValueUtils.ParseDateTime(startAt);
			EndAt = ValueUtils.ParseDateTime(endAt);
		}

		#endregion ISerializationCallbackReceiver

		public Boolean IsAvatar()
		{
			// The literal comes first, so a null priorityTab returns false without throwing.
			return "change".Equals(priorityTab);
		}
	}
}
