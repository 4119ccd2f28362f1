/*
 * Adds two timers to the matching game. While not playing, a waiting timer starts once the entry
 * count reaches minPlayerCount, and it starts the game when it finishes. While playing, a timer
 * running to StartTime plus playingSecond ends the game. Each timer pushes its seconds values to
 * OnCountdownAsObservable, but only for the local player's phase, and each is dropped if the game
 * starts or ends some other way first.
 */
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Manager;
using System;
using System.Linq;
using UniRx;
using UnityEngine;
public class CountdownMatchingGameSystem : MatchingGameSystem
{
	[SerializeField]
	private float waitingSecond;
	[SerializeField]
	private float playingSecond;
	/// <summary>
	/// Created lazily by the getter, so ticks are pushed only after the observable has been
	/// requested.
	/// </summary>
	private Subject<int> onCountdown;
	public IObservable<int> OnCountdownAsObservable
	{
		get
		{
			return this.onCountdown ?? (this.onCountdown = new Subject<int>());
		}
	}
	protected override void Start()
	{
		base.Start();
		// The outer Switch rebuilds this whenever IsPlaying turns false. The inner Switch restarts
		// the waiting timer for each qualifying add: an add that brings the count to exactly
		// minPlayerCount, or the one seeded event when that count is already met. The timer is
		// dropped one frame after the game starts, or when removals push the count below
		// minPlayerCount.
		this.IsPlaying.Where((bool x) => !x).Select((bool _) => this.EntryPlayers.ObserveAdd().Where((CollectionAddEvent<OutingPlayerController> __) => this.EntryPlayers.Count == this.minPlayerCount).Merge(this.LatestEntryObserveAdd()).TakeUntil(this.IsPlaying.Where((bool x) => x)).Select((CollectionAddEvent<OutingPlayerController> __) => DateTimeManager.IntervalTimerOnSeconds(this.waitingSecond).Do(delegate(double seconds)
		{
			if (this.onCountdown != null && this.IsWaitingMyPlayer)
			{
				this.onCountdown.OnNext((int)seconds);
			}
		}).TakeLast(1).TakeUntil(this.OnStartGameAsObservable.DelayFrame(1, FrameCountType.Update)).TakeUntil(this.EntryPlayers.ObserveRemove().Where((CollectionRemoveEvent<OutingPlayerController> ___) => this.EntryPlayers.Count < this.minPlayerCount))).Switch()).Switch().Subscribe(delegate(double _)
		{
			// TakeLast(1) emits only when the timer itself completes, and the TakeUntil calls come
			// after it, so a timer that was cut off never starts the game.
			this.StartGameSafe();
		}).AddTo(base.gameObject);
		// Skip(1) ignores the current IsPlaying value, so only a later change to false cancels the
		// play timer.
		this.IsPlaying.Where((bool x) => x).Select((bool _) => DateTimeManager.IntervalTimerOnSeconds(this.StartTime + TimeSpan.FromSeconds((double)this.playingSecond)).Do(delegate(double seconds)
		{
			if (this.onCountdown != null && this.IsPlayingMyPlayer)
			{
				this.onCountdown.OnNext((int)seconds);
			}
		}).TakeLast(1).TakeUntil(this.OnEndGameAsObservable.DelayFrame(1, FrameCountType.Update)).TakeUntil(this.IsPlaying.Skip(1).Where((bool x) => !x))).Switch().Subscribe(delegate(double _)
		{
			this.EndGameSafe();
		}).AddTo(base.gameObject);
	}
	/// <summary>
	/// Returns one synthetic add event for the last entry when the minimum is already met, so the
	/// waiting timer starts even though no new add arrives.
	/// </summary>
	private IObservable<CollectionAddEvent<OutingPlayerController>> LatestEntryObserveAdd()
	{
		if (this.EntryPlayers.Count >= base.minPlayerCount)
		{
			return Observable.Return<CollectionAddEvent<OutingPlayerController>>(new CollectionAddEvent<OutingPlayerController>(this.EntryPlayers.Count - 1, this.EntryPlayers.LastOrDefault<OutingPlayerController>()));
		}
		return Observable.Empty<CollectionAddEvent<OutingPlayerController>>();
	}
}
