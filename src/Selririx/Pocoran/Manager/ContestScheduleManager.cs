/*
 * Tracks each contest's phase as a ReactiveProperty keyed by contest id and moves it forward with
 * one-shot timers. SetObserver publishes the current state and then schedules a timer to the
 * current round's next boundary; when the timer fires, it changes the phase and calls SetObserver
 * again. A contest therefore goes Preparation, Entry, Vote, an optional Aggregation, Result and
 * End. End either moves on to the next remaining round or closes the contest. GetContestState can
 * be called before SetObserver: it creates the property with no value, and that same property is
 * filled once observation starts. All timers are tied to the manager's GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Triggers;

namespace Selririx.Pocoran.Manager
{
  public class ContestScheduleManager : SingletonMonoBehaviour<ContestScheduleManager>
  {
    private readonly Dictionary<long, ReactiveProperty<ContestState>> contestStates =
      new Dictionary<long, ReactiveProperty<ContestState>>();

    /// <summary>
    /// 指定コンテストのIDの監視対象をReactivePropertyで返す(返された時点では未初期化)
    /// 使用する際はSetObserverを事前に呼んである必要がある
    /// </summary>
    public IReadOnlyReactiveProperty<ContestState> GetContestState(long contestId)
    {
      // observableであることが大事なので、servermastermanagerの方は参照しない。
      if (!contestStates.ContainsKey(contestId))
        contestStates[contestId] = new ReactiveProperty<ContestState>();
      // The same property instance is returned for an id every time, so a subscriber taken early
      // still receives the notifications sent later by NotifyChangedState.
      return contestStates[contestId];
    }

    /// <summary>
    /// 指定コンテストのステータス更新を開始する
    /// </summary>
    public void SetObserver(List<ContestModel> contests)
    {
      contests.ForEach(SetObserver);
    }

    public void SetObserver(ContestModel contest)
    {
      SetObserver(new ContestState(contest));
    }

    public void SetObserver(ContestState state)
    {
      // Publishing comes before the isOpen check, so a contest that has just closed still emits
      // its final state once.
      NotifyChangedState(state);

      if (!state.isOpen)
        return;

      // Each timer's delay is the round boundary minus managed time, so the phases follow the
      // DateTimeManager clock and not the device clock.
      var now = ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime();
      var currentRound = state.round;

      switch (state.phase)
      {
        case ContestPhase.Preparation:
          Observable.Timer(currentRound.EntryStartAt - now)
            .Subscribe((_) =>
            {
              state.phase = ContestPhase.Entry;
              SetObserver(state);
            })
            .AddTo(gameObject);
          break;

        case ContestPhase.Entry:
          Observable.Timer(currentRound.VoteStartAt - now)
            .Subscribe((_) =>
            {
              state.phase = ContestPhase.Vote;
              SetObserver(state);
            })
            .AddTo(gameObject);
          break;

        case ContestPhase.Vote:
          Observable.Timer(currentRound.VoteEndAt - now)
            .Subscribe((_) =>
            {
              // A round with an aggregation step goes Vote to Aggregation to Result, with Result
              // starting at ResultStartAt; without it, voting ends straight into Result.
              state.phase = currentRound.IsExistAggregation() ?
                ContestPhase.Aggregation : ContestPhase.Result;
              SetObserver(state);
            })
            .AddTo(gameObject);
          break;

        case ContestPhase.Aggregation:
          Observable.Timer(currentRound.ResultStartAt - now)
            .Subscribe((_) =>
            {
              state.phase = ContestPhase.Result;
              SetObserver(state);
            })
            .AddTo(gameObject);
          break;

        case ContestPhase.Result:
          Observable.Timer(currentRound.ResultEndAt - now)
            .Subscribe((_) =>
            {
              state.phase = ContestPhase.End;
              SetObserver(state);
            })
            .AddTo(gameObject);
          break;

        case ContestPhase.End:
          // Index 0 is the round that just ended, and removing it makes the next one current. For
          // example, rounds [r1, r2] become [r2] after r1 ends, and r2 starts in Preparation;
          // after r2 ends the list is empty and the contest closes.
          state.remainingSortedRounds.RemoveAt(0);
          if (state.remainingSortedRounds.Count > 0)
          {
            var nextRound = state.remainingSortedRounds[0];
            state.round = nextRound;
            state.phase = ContestPhase.Preparation;
          }
          else
          {
            state.isOpen = false;
          }

          // This call has no timer, so the new round's Preparation, or the closed state, is
          // published at once; a closed contest stops at the isOpen check.
          SetObserver(state);
          break;
      }
    }

    private void NotifyChangedState(ContestState state)
    {
      if (!contestStates.ContainsKey(state.contest.contestId))
        contestStates[state.contest.contestId] = new ReactiveProperty<ContestState>();

      // The same ContestState object is changed and set again, and a plain Value assignment of an
      // equal reference would not notify, so the notify is forced.
      contestStates[state.contest.contestId].SetValueAndForceNotify(state);
    }
  }
}
