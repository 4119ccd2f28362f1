/*
 * Handles a food task object. A pointer press plays a scale punch, which does not restart while
 * one is still running. On success, PrizeGroupCode picks a player search animation, and onComplete
 * is passed straight through as its callback. An analytics event carrying the object's Id is
 * logged right after the switch.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;

namespace Selririx.Pocoran.Controller
{
    public class OutingFoodController : TaskObjectBaseController
    {
        private Tweener punchTweener;

        [SerializeField]
        private Vector3 punch = new Vector3(0.2f,0.2f);

        [SerializeField]
        private float punchDuration = 0.5f;

        #region PROPERTY
        public override bool RequiredStart => false;
        #endregion PROPERTY

        protected override void SetPointerDownEvent()
        {
            GetOrAddComponent<ObservablePointerDownTrigger>(gameObject).OnPointerDownAsObservable().Subscribe(_ =>
            {
                // A null or finished tweener allows a new punch, so rapid taps cannot pile up
                // scale tweens.
                if (punchTweener == null || !punchTweener.IsPlaying())
                {
                    // With the default punch (0.2, 0.2, 0), only x and y are punched. The tween
                    // uses one vibration and elasticity 1.
                    punchTweener = transform.DOPunchScale(punch, punchDuration, 1, 1);
                }
            });
        }

        public override void OnTaskSuccess(System.Action onComplete)
        {
            Controllers.OutingPlayerController player = Managers.Outing.OutingPlayerManager.Instance.PlayerController;

            switch (PrizeGroupCode)
            {
                case 1:
                    player.SetAnimationKeySync("Search_Normal", false, onComplete);
                    break;
                case 2:
                    player.SetAnimationKeySync("Search_Rare", false, onComplete);
                    break;
                case 3:
                    player.SetAnimationKeySync("Search_SuperRare", false, onComplete);
                    break;
                default:
                    onComplete();
                    break;
            }

            // Logged for every prize group, right after the player animation starts. For unknown
            // groups it is logged after onComplete has already run.
            Util.ColomeGAUtil.LogEventWithCustomDim(ColomeGAEvent.Category.Act.ToString(), ColomeGAEvent.Action.Food.ToString(), Id.ToString());            
        }
    }
}
