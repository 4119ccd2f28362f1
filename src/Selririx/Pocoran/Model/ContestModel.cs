/*
 * Holds a contest's id, name, rounds and link, and keeps its start and end as DateTime properties;
 * OnBeforeSerialize copies them into private string fields that Unity can store, and
 * OnAfterDeserialize parses those strings back.
 */
using System;
using UnityEngine;
using JsonFx.Json;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// コンテスト
	/// </summary>
	[System.Serializable]
	public class ContestModel : ISerializationCallbackReceiver
	{
		public long contestId;
		public string contestName;
		public ContestRound[] contestRound;
		public string url;

		[JsonName( "startAt" )]
		public DateTime StartAt { get; set; }

		[JsonName( "endAt" )]
		public DateTime EndAt { get; set; }

		// ISerializationCallbackReceiverの実装

		public virtual void OnBeforeSerialize()
		{
			startAt = StartAt.ToString();
			endAt = EndAt.ToString();
		}

		public virtual void OnAfterDeserialize()
		{
			StartAt = ValueUtils.ParseDateTime( startAt );
			EndAt = ValueUtils.ParseDateTime( endAt );
		}

		[SerializeField] private string startAt;
		[SerializeField] private string endAt;
	}
}
