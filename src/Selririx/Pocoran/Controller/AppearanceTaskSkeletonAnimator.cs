/*
 * Drives a Spine skeleton's animations from a task object's events and its appearance switcher. On
 * appearing, it plays an entry animation that depends on direction, spawns an optional effect, and
 * then loops a random default animation. On disappearing, it plays an exit animation only if a
 * default animation is playing. Success replaces track 0 with the success animation. Participant
 * counts decide whether an exit is queued or a default animation keeps looping. Both components
 * must be on the same object, or nothing is subscribed.
 */
using System;
using System.Linq;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Model;
using UniRx;
using Spine.Unity;
using Selririx.Pocoran.Common;

namespace Selririx.Pocoran.Controller {
	public class AppearanceTaskSkeletonAnimator : CustomMonoBehaviour {
		[SerializeField]
		private SkeletonAnimation sk;

		[SerializeField]
		private string[] defaultAnimations;

		[SerializeField]
		private string upAppearanceAnimation;

		[SerializeField]
		private string downAppearanceAnimation;

		[SerializeField]
		private string upDisappearanceAnimation;

		[SerializeField]
		private string downDisappearanceAnimation;

		[SerializeField]
		private string successAnimation;

		[SerializeField]
		private GameObject effectObjectPrefab;

		[SerializeField]
		private Transform effectParent;

		[SerializeField]
		private Vector3 upEffectPosition;

		[SerializeField]
		private Vector3 downEffectPosition;


		private void Start() {
			var taskObject = GetComponent<TaskObjectBaseController>();
			if (taskObject == null) {
                return;
			}

			var switchable = GetComponent<TaskAppearanceSwitcher>();
			if (switchable == null) {
				return;
			}

			// 成功時
			taskObject.OnFinishTaskAsObservable
				.Where(x => x.IsSuccess)
					.SubscribeWithState(sk, ((_, s) => {
				// Clearing track 0 first makes the success animation start at once instead of
				// being queued behind the current one.
				s.state.ClearTrack(0);
				s.SetAnimation(successAnimation);
			}));

			// 参加者0で消える
			taskObject.OnDecreaseParticipationAsObservable()
				.Where(_ => taskObject.ParticipationInfoList.Count == 0)
					.SubscribeWithState(sk, (_, s) => {

							// 現在の出現中にクリアされたなら終了アニメを優先して再生
							if (switchable.IsFinishTaskDuringCurrentAppearance) {
					var anim = upDisappearanceAnimation;
					// Here a positive y direction queues the down exit animation, and zero or
					// negative queues the up one.
					if (switchable.AppearanceDirection.y > 0f) {
						anim = downDisappearanceAnimation;
					}
					s.AddAnimation(anim);
				}
				// 参加者0になっても終了条件を満たすまでデフォルトアニメをループ
				else {
					// With no default animations nothing is queued, and the current animation
					// keeps running.
					if (defaultAnimations.Length <= 0) {
						return;
					}
					var defaultAnim = defaultAnimations[UnityEngine.Random.Range(0, defaultAnimations.Length)];
					sk.AddAnimation(defaultAnim, true);
				}
			});

			// 参加者1以上になったら
			taskObject.OnIncreaseParticipationAsObservable()
				.Where(_ => taskObject.Multiple && taskObject.ParticipationInfoList.Count == 1)
				.Subscribe(_ => {
				if (defaultAnimations.Length <= 0) {
					return;
				}

				var currentAnimation = sk.AnimationName;
				// If the current animation name matches any default animation, one is already
				// looping and no new loop is queued.
				var defaultContains = defaultAnimations.Count(x => x == currentAnimation) > 0;

				// デフォルトアニメを再生中でないならデフォルトアニメをループ
				if (!defaultContains) { 
					var defaultAnim = defaultAnimations[UnityEngine.Random.Range(0, defaultAnimations.Length)];
					sk.AddAnimation(defaultAnim, true);
				}
			});

			// 出現開始
			switchable.IsDuringAppearance
				.Where(x => x)
				.SubscribeWithState(sk, (_, s) => {
				// セットするアニメのエフェクトを表示
				var start = downAppearanceAnimation;
				var effectPosition = downEffectPosition;
				// A positive y picks the up entry animation and the up effect offset. Zero or
				// negative keeps the down pair.
				if (switchable.AppearanceDirection.y > 0f) {
					start = upAppearanceAnimation;
					effectPosition = upEffectPosition;
				}
				s.state.ClearTrack(0);// これやるとStart関数前に表示して一瞬TrackIndex「-1」でAnimationNameへのアクセスで例外起きる可能性
				s.SetAnimation(start);

				// エフェクト表示
				if (effectObjectPrefab != null) {
					// The offset is written to localPosition after parenting, so it is relative to
					// effectParent.
					var eft = GameObject.Instantiate(effectObjectPrefab).transform;
					eft.SetParent(effectParent);
					eft.localPosition = effectPosition;
				}

				// デフォルトアニメ再生
				if (defaultAnimations.Length > 0) {
					var defaultAnim = defaultAnimations[UnityEngine.Random.Range(0, defaultAnimations.Length)];
					s.AddAnimation(defaultAnim, true);
				}
			});

			switchable.IsDuringAppearance
				.SkipLatestValueOnSubscribe()
				.Where(x => !x)
				.SubscribeWithState (sk, (_, s) => {
				var currentAnimation = s.AnimationName;
				var defaultContains = defaultAnimations.Count(x => x == currentAnimation) > 0;

				// 現在がデフォルトアニメで再生中でないなら終了として
				// 終了アニメ再生
				if (!defaultContains)
				{
					return;
				}

				var end = upDisappearanceAnimation;
				// 終了ならDelayで直ぐ別のクリアを優先して表示開始する可能性があるがイグノアしている
				if (switchable.AppearanceDirection.y > 0f) {
					end = downDisappearanceAnimation;
				}
				s.state.ClearTrack(0);// これやるとStart関数前に表示して一瞬TrackIndex「-1」でAnimationNameへのアクセスで例外起きる可能性
				s.SetAnimation(end);
			});
		}
	}
}
