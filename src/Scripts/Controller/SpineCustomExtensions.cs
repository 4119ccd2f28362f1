using System;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// Spine のアニメーション再生の簡易呼び出し
	/// </summary>
	public static class SpineCustomExtensions
	{
		/// <summary>トラック0で name を再生する. ループしない時は終わったら onComplete</summary>
		public static Spine.TrackEntry SetAnimation(this SkeletonAnimation skeletonAnimation, string name, bool loop, Action onComplete = null)
		{
			Spine.TrackEntry entry = skeletonAnimation.AnimationState.SetAnimation(0, name, loop);
			if (onComplete != null && entry != null)
			{
				bool called = false;
				entry.Complete += (state, trackIndex, loopCount) =>
				{
					if (called || loop) return;
					called = true;
					onComplete();
				};
			}
			return entry;
		}
	
		/// <summary>トラック trackIndex で name を再生し、一周終わったら(ループでも)一度だけ onComplete</summary>
		public static Spine.TrackEntry SetAnimationEx(this SkeletonAnimation skeletonAnimation, int trackIndex, string name, bool loop, Action onComplete)
		{
			Spine.TrackEntry entry = skeletonAnimation.AnimationState.SetAnimation(trackIndex, name, loop);
			if (onComplete != null && entry != null)
			{
				bool called = false;
				entry.Complete += (state, index, loopCount) =>
				{
					if (called) return;
					called = true;
					onComplete();
				};
			}
			return entry;
		}
	}
}
