/*
 * Combines a contest, one of its rounds, and an entry's rank and score into a model for display.
 * The constructor fixes the phase from DateTimeManager's managed time and finds the round's
 * position in the contest. Next uses that position to build the following round's model, and
 * GetNextEntryPeriodString formats when that round opens. The phase is a snapshot taken at
 * construction, so CanEntry and IsActive do not change as time passes on an existing instance.
 */
namespace Selririx.Pocoran.Model.Coordinate
{
  using System;
  using Selririx.Pocoran.Manager;
  using UnityEngine;

  [Serializable]
  public class CoordinateContestModel
  {
    [SerializeField]
    private ContestModel contest;
    [SerializeField]
    private ContestRound round;
    [SerializeField]
    private ContestPhase phase;
    [SerializeField]
    private int roundIndex;
    [SerializeField]
    private long rank;
    [SerializeField]
    private long score;


    public CoordinateContestModel(ContestModel contest, ContestRound round, long rank, long score)
    {
      this.contest = contest;
      this.round = round;
      this.phase = round.GetPhase(DateTimeManager.Instance.GetManagedTime());

      // Linear search by contestRoundId where the first match wins; if no round matches,
      // roundIndex stays 0, so Next then returns the second round.
      for (int i = 0; i < contest.contestRound.Length; i++)
      {
        if (contest.contestRound[i].contestRoundId == round.contestRoundId)
        {
          this.roundIndex = i;
          break;
        }
      }
      this.rank = rank;
      this.score = score;
    }

    public string ContestName
    {
      get
      {
        return this.contest.contestName;
      }
    }

    public string RoundName
    {
      get
      {
        return this.round.contestRoundName;
      }
    }

    public ContestPhase Phase
    {
      get
      {
        return this.phase;
      }
    }

    public int RoundNumber
    {
      get
      {
        return this.round.round;
      }
    }

    public long RoundId
    {
      get
      {
        return this.round.contestRoundId;
      }
    }

    public long Score
    {
      get
      {
        return this.score;
      }
    }

    public string HelpUrl
    {
      get
      {
        return this.contest.url;
      }
    }

    /// <summary>
    /// 次の本戦
    /// </summary>
    public CoordinateContestModel Next
    {
      get
      {
        // Returns null on the last round; otherwise the new model has rank and score 0 and takes
        // its own phase from the current time.
        if (this.roundIndex + 1 < this.contest.contestRound.Length)
        {
          return new CoordinateContestModel(this.contest,
            this.contest.contestRound[this.roundIndex + 1],
            0, 0);
        }
        return null;
      }
    }

    /// <summary>
    /// Indexed by whole days minus one, for entry starts that are one or two whole days away.
    /// </summary>
    readonly string[] DAYS_TEXT = new string[] { "明日", "明後日" };
    public string GetNextEntryPeriodString()
    {
      // Returns an empty string when there is no next round.
      var nextRound = this.Next;

      if (nextRound == null)
      {
        return string.Empty;
      }
      var entryStartAt = nextRound.round.EntryStartAt;
      var now = DateTimeManager.Instance.GetManagedTime();
      var span = entryStartAt - now;

      // TimeSpan.Days truncates toward zero, so a start 5 hours in the past still gives 0; the
      // result is negative only when the start is a full day or more in the past.
      var days = span.Days;

      if (days < 0)
      {
        return string.Empty;
      }
      // Under 24 hours, a matching day-of-month gives "HH:mm": now 09:00 and a start at 18:30 the
      // same day gives "18:30", while 08:00 the next morning gives DAYS_TEXT[0]. Only Day is
      // compared, not month or year.
      if (days == 0)
      {
        if (entryStartAt.Day == now.Day)
        {
          return string.Format("{0:00}:{1:00}", entryStartAt.Hour, entryStartAt.Minute);
        }
        return DAYS_TEXT[0];
      }
      // For example, 30 hours ahead gives Days 1 and DAYS_TEXT[0]; 50 hours ahead gives Days 2 and
      // DAYS_TEXT[1].
      if (days <= DAYS_TEXT.Length)
      {
        return DAYS_TEXT[days - 1];
      }

      // Three or more whole days ahead prints month/day with two digits each, e.g. "04/07".
      return string.Format("{0:00}/{1:00}", entryStartAt.Month, entryStartAt.Day);
    }


    public string GetResultString()
    {
      // Three lines: the round name, a fixed label, and the rank given to the constructor, which
      // is 0 for models built by Next.
      return string.Format("{0}\nエントリーコーデ\n結果：第{1}位", RoundName, this.rank);
    }

    public bool CanEntry
    {
      get
      {
        return this.phase == ContestPhase.Entry;
      }
    }
    public bool IsActive
    {
      get
      {
        // Every phase except Unknown and End counts as active, including Result.
        return this.phase != ContestPhase.Unknown && this.phase != ContestPhase.End;
      }
    }





  }
}
