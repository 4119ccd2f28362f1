/*
 * Shows or hides one serialized GameObject as a player enters or leaves an outing action. On entry
 * the target is set to isEnableOnPlay and on leave to the opposite, and Initialize can hide it up
 * front.
 */
using UnityEngine;
using Selririx.Pocoran.Controllers;

namespace Selririx.Pocoran.Controller
{

    public class OutingEnableAction : OutingActionComponent
    {

        [SerializeField]
        GameObject target;

        [Tooltip("初期化時に非表示にするかどうか")]
        [SerializeField]
        protected bool isDeactiveOnInitialize = true;

        [Tooltip("参加時にアタッチするかどうか")]
        [SerializeField]
        protected bool isEnableOnPlay = true;

        public override void Initialize(NonTaskActionController owner)
        {
            base.Initialize(owner);
            // The enter and leave hooks dereference target without this check, so target is
            // expected to be assigned in the inspector.
            if (target != null && isDeactiveOnInitialize)
            {
                target.SetActive(false);
            }
        }

        public override void OnActionEnter(OutingPlayerController player, ParticipationInfo participationInfo, bool inPlay)
        {
            Debug.Log("[" + this.GetType().Name + "::OnActionEnter]");
            // With isEnableOnPlay false the logic inverts: entering hides the target and leaving
            // shows it again; SetActive is only called when GetActive reports a different state.
            if (target.GetActive() != isEnableOnPlay)
            {
                target.SetActive(isEnableOnPlay);
            }
        }

        public override void OnActionLeave(OutingPlayerController player, ParticipationInfo participationInfo)
        {
            Debug.Log("[" + this.GetType().Name + "::OnActionLeave]");
            if (target.GetActive() != !isEnableOnPlay)
            {
                target.SetActive(!isEnableOnPlay);
            }
        }
    }
}
