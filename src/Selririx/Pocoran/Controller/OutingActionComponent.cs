/*
 * Base MonoBehaviour for outing actions. Initialize stores the owning NonTaskActionController
 * once, and subclasses override the enter and leave hooks, which here only log the runtime type
 * name.
 */
using UnityEngine;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Models;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Controller
{
    public class OutingActionComponent : MonoBehaviour
    {

        /// <summary>
        /// Set only by Initialize; subclasses read the owner's flags through it and call Finish on
        /// it when their action ends.
        /// </summary>
        public NonTaskActionController Owner { get; private set; }

        public virtual void Initialize(NonTaskActionController owner)
        {
            Owner = owner;
        }

        public virtual void OnActionEnter(OutingPlayerController player, ParticipationInfo participationInfo, bool inPlay)
        {
            Debug.Log("[" + this.GetType().Name + "::OnActionEnter]");
        }

        public virtual void OnActionLeave(OutingPlayerController player, ParticipationInfo participationInfo)
        {
            Debug.Log("[" + this.GetType().Name + "::OnActionLeave]");
        }

    }
}
