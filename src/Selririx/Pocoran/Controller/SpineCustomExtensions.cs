/*
 * Shortcuts over a Spine skeleton's animation state. They play or queue named animations with an
 * optional completion callback, resolve names to animations, and chain several animations while
 * summing their durations. They can also copy another skeleton's current track 0 animation.
 * Callbacks hang on the track entry's Complete event and are guarded by a captured flag so they
 * run at most once.
 */
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// Spine のアニメーション再生の簡易呼び出し
	/// </summary>
	public static class SpineCustomExtensions
	{
		/// <summary>トラック0で name を再生する. ループしない時は終わったら onComplete</summary>
		public static Spine.TrackEntry SetAnimation(this SkeletonAnimation skeletonAnimation, string name, bool loop = false, Action onComplete = null)
		{
			Spine.TrackEntry entry = skeletonAnimation.AnimationState.SetAnimation(0, name, loop);
			// No handler is attached when onComplete is null or no entry came back.
			if (onComplete != null && entry != null)
			{
				bool called = false;
				entry.Complete += (state, trackIndex, loopCount) =>
				{
					// When loop is set the callback never runs; otherwise the flag stops a second
					// Complete event from firing it again.
					if (called || loop) return;
					called = true;
					onComplete();
				};
			}
			return entry;
		}
	
		/// <summary>トラック0で name を再生し、一周終わったら(ループでも)一度だけ onComplete</summary>
		public static Spine.TrackEntry SetAnimationEx(this SkeletonAnimation skeletonAnimation, string name, bool loop, Action onComplete = null)
		{
			return skeletonAnimation.SetAnimationEx(0, name, loop, onComplete);
		}

		/// <summary>トラック trackIndex で name を再生し、一周終わったら(ループでも)一度だけ onComplete</summary>
		public static Spine.TrackEntry SetAnimationEx(this SkeletonAnimation skeletonAnimation, int trackIndex, string name, bool loop, Action onComplete = null)
		{
			Spine.TrackEntry entry = skeletonAnimation.AnimationState.SetAnimation(trackIndex, name, loop);
			if (onComplete != null && entry != null)
			{
				bool called = false;
				entry.Complete += (state, index, loopCount) =>
				{
					// Unlike SetAnimation, loop is not checked here, so a looping animation fires
					// the callback after its first cycle and never again.
					if (called) return;
					called = true;
					onComplete();
				};
			}
			return entry;
		}
	
		/// <summary>名前からアニメーションを探す(無いものは飛ばす)</summary>
		public static IEnumerable<Spine.Animation> GetAnimations(this SkeletonAnimation skeletonAnimation, IEnumerable<string> names)
		{
			var result = new List<Spine.Animation>();
			foreach (string name in names)
			{
				// Names with no matching animation in the skeleton data are dropped, so the result
				// can be shorter than names.
				Spine.Animation animation = skeletonAnimation.Skeleton.Data.FindAnimation(name);
				if (animation != null)
				{
					result.Add(animation);
				}
			}
			return result;
		}

		/// <summary>トラック0でアニメーションを順に再生し直す. 全部の長さを返す</summary>
		public static float SetAnimations(this SkeletonAnimation skeletonAnimation, IEnumerable<Spine.Animation> animations)
		{
			// The first animation replaces track 0 and the rest queue behind it with no delay, so
			// the durations add up: 0.5 s and 1.2 s return 1.7. An empty sequence leaves the track
			// untouched and returns 0.
			float duration = 0f;
			bool first = true;
			foreach (Spine.Animation animation in animations)
			{
				if (first)
				{
					skeletonAnimation.AnimationState.SetAnimation(0, animation, false);
					first = false;
				}
				else
				{
					skeletonAnimation.AnimationState.AddAnimation(0, animation, false, 0f);
				}
				duration += animation.Duration;
			}
			return duration;
		}

		/// <summary>トラック0の今のアニメーションの後に順に続ける. 足した分の長さを返す</summary>
		public static float AddAnimations(this SkeletonAnimation skeletonAnimation, IEnumerable<Spine.Animation> animations)
		{
			float duration = 0f;
			foreach (Spine.Animation animation in animations)
			{
				// Each animation is queued after whatever is already on track 0, and the returned
				// sum excludes what was already playing.
				skeletonAnimation.AnimationState.AddAnimation(0, animation, false, 0f);
				duration += animation.Duration;
			}
			return duration;
		}

		/// <summary>トラック0の今のアニメーションの後に name を続ける. ループしない時は終わったら onComplete</summary>
		public static Spine.TrackEntry AddAnimation(this SkeletonAnimation skeletonAnimation, string name, bool loop = false, Action onComplete = null)
		{
			Spine.TrackEntry entry = skeletonAnimation.AnimationState.AddAnimation(0, name, loop, 0f);
			if (onComplete != null && entry != null)
			{
				bool called = false;
				entry.Complete += (state, trackIndex, loopCount) =>
				{
					// As in SetAnimation, a looping entry never fires the callback.
					if (called || loop) return;
					called = true;
					onComplete();
				};
			}
			return entry;
		}

		/// <summary>head がトラック0で再生中のアニメーションを、同じ再生位置と速さで再生する</summary>
		public static Spine.TrackEntry Synchronize(this SkeletonAnimation skeletonAnimation, SkeletonAnimation head)
		{
			Spine.TrackEntry headEntry = head.AnimationState.GetCurrent(0);
			// Returns null and changes nothing when head is playing nothing on track 0.
			if (headEntry == null || headEntry.Animation == null)
			{
				return null;
			}
			// The animation is found by name in this skeleton's own data.
			Spine.TrackEntry entry = skeletonAnimation.AnimationState.SetAnimation(0, headEntry.Animation.Name, headEntry.Loop);
			if (entry != null)
			{
				// Copying the time and speed after setting the animation makes both skeletons show
				// the same frame: if head is 0.8 s in at speed 1, this skeleton also starts at 0.8
				// s.
				entry.Time = headEntry.Time;
				entry.TimeScale = headEntry.TimeScale;
			}
			return entry;
		}
	}
}
