/*
 * Describes one contest round by five DateTime boundaries and maps a given moment onto a phase of
 * that round. The boundaries are exposed as properties for JsonFx. The
 * ISerializationCallbackReceiver hooks mirror them into private string fields, so Unity's
 * serializer can carry them.
 */
using System;
using UnityEngine;
using JsonFx.Json;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Model
{
	[System.Serializable]
	public class ContestRound : ISerializationCallbackReceiver
	{
		public long contestRoundId;
		public string contestRoundName;
		public int round;

		[JsonName( "entryStartAt" )]
		public DateTime EntryStartAt { get; set; }

		[JsonName( "voteStartAt" )]
		public DateTime VoteStartAt { get; set; }

		[JsonName( "voteEndAt" )]
		public DateTime VoteEndAt { get; set; }

		[JsonName( "resultStartAt" )]
		public DateTime ResultStartAt { get; set; }

		[JsonName( "resultEndAt" )]
		public DateTime ResultEndAt { get; set; }

		/// <summary>
		/// Checks the boundaries in ascending order and returns the first phase whose end still
		/// lies after time. Each bound is exclusive, so a time equal to VoteStartAt already counts
		/// as Vote. The result relies on the five times being in ascending order.
		/// </summary>
		public ContestPhase GetPhase( DateTime time )
		{
			if ( time < EntryStartAt )
				return ContestPhase.Preparation;
			if ( time < VoteStartAt )
				return ContestPhase.Entry;
			if ( time < VoteEndAt )
				return ContestPhase.Vote;
			if ( time < ResultStartAt )
				return ContestPhase.Aggregation;
			if ( time < ResultEndAt )
				return ContestPhase.Result;
			return ContestPhase.End;
		}

		/// <summary>
		/// True only when there is a gap between vote end and result start. With equal times
		/// GetPhase never returns Aggregation, since time &lt; ResultStartAt then fails whenever
		/// time &lt; VoteEndAt has failed.
		/// </summary>
		public bool IsExistAggregation()
		{
			return VoteEndAt < ResultStartAt;
		}

		// ISerializationCallbackReceiverの実装

		public virtual void OnBeforeSerialize()
		{
			entryStartAt = EntryStartAt.ToString();
			voteStartAt = VoteStartAt.ToString();
			voteEndAt = VoteEndAt.ToString();
			resultStartAt = ResultStartAt.ToString();
			resultEndAt = ResultEndAt.ToString();
		}

		public virtual void OnAfterDeserialize()
		{
			EntryStartAt = ValueUtils.ParseDateTime( entryStartAt );
			VoteStartAt = ValueUtils.ParseDateTime( voteStartAt );
			VoteEndAt = ValueUtils.ParseDateTime( voteEndAt );
			ResultStartAt = ValueUtils.ParseDateTime( resultStartAt );
			ResultEndAt = ValueUtils.ParseDateTime( resultEndAt );
		}

		[SerializeField] private string entryStartAt;
		[SerializeField] private string voteStartAt;
		[SerializeField] private string voteEndAt;
		[SerializeField] private string resultStartAt;
		[SerializeField] private string resultEndAt;
	}
}
