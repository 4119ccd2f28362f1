/*
 * Handles a candy task object that is tinted through its skeleton color instead of materials. On
 * success, PrizeGroupCode picks a player search animation, and once that is complete the candy
 * plays its own success animation. Recast start and end each run a coroutine that waits three
 * seconds. The start coroutine then sets the candy to half alpha, the end coroutine sets it back
 * to opaque, and both restart the default animation.
 */
using System.Collections;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

namespace Selririx.Pocoran.Controller
{
    public class OutingCandyController : TaskObjectBaseController
    {
        [SerializeField]
        protected SkeletonAnimation skeletonAnimation;

        public string successAnimationName;

        public string defaultAnimationName;

        #region PROPERTY
        public override bool RequiredStart => false;

        public SkeletonAnimation SkeletonAnimation
        {
            get
            {
                if (skeletonAnimation == null)
                {
                    skeletonAnimation = GetComponent<SkeletonAnimation>();
                }

                return skeletonAnimation;
            }
        }
        #endregion PROPERTY

        public override void SetColor(Color color, int index = 0)
        {
            // Sets the skeleton's color, so alpha changes here fade the whole skeleton.
            SkeletonAnimation.Skeleton.SetColor(color);
        }

        public override void OnTaskSuccess(System.Action onComplete)
        {
            Controllers.OutingPlayerController player = Managers.Outing.OutingPlayerManager.Instance.PlayerController;
            // Added last, so the success animation plays after the caller's completion handlers.
            // This happens when the player animation calls back, or at once for unknown prize
            // groups.
            onComplete += () => SkeletonAnimation.SetAnimation(successAnimationName);

            switch (PrizeGroupCode)
            {
                case 1:
                    player.SetAnimationKeySync("Search_Normal", false, () => onComplete());
                    break;
                case 2:
                    player.SetAnimationKeySync("Search_Rare", false, () => onComplete());
                    break;
                case 3:
                    player.SetAnimationKeySync("Search_SuperRare", false, () => onComplete());
                    break;
                default:
                    onComplete();
                    break;
            }
        }

        public override void OnRecastStart()
        {
            // Starting recast end during this three-second wait leaves both coroutines running.
            // The one started later applies its color last.
            StartCoroutine(CandyRecastStart());
        }

        IEnumerator CandyRecastStart()
        {
            yield return new WaitForSeconds(3.0f);
            // Half alpha marks the candy as unavailable during the recast.
            SkeletonAnimation.Skeleton.SetColor(new Color(1f, 1f, 1f, 0.5f));
            SkeletonAnimation.SetAnimation(defaultAnimationName);
        }

        public override void OnRecastEnd()
        {
            StartCoroutine(CandyRecastEnd());
        }

        IEnumerator CandyRecastEnd()
        {
            yield return new WaitForSeconds(3.0f);
            // Restores full opacity after the same three-second delay.
            SkeletonAnimation.Skeleton.SetColor(new Color(1f, 1f, 1f, 1f));
            SkeletonAnimation.SetAnimation(defaultAnimationName);
        }
    }
}
