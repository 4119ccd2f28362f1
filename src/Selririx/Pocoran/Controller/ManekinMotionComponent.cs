/*
 * Plays animations on the SkeletonAnimation attached to the same GameObject, turning motion keys
 * into motions for the current outfit. Init must run before any play call so the outfit is set.
 * Every play method looks the key up through ManekinMotionModel.GetAnimation and does nothing when
 * that returns null.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
// ------ MonoBehaviour list ------
// ManekinMotionComponent

    /// <summary>
    /// マネキンアニメーション制御スクリプト
    /// </summary>
    [RequireComponent(typeof(SkeletonAnimation))]
    public class ManekinMotionComponent : CustomMonoBehaviour
    {
        #region private parameters

        /// <summary>
        /// Set by Init, with its attributes refreshed before any lookup uses them.
        /// </summary>
        private UserOutfit outfit;

        private SkeletonAnimation manekin;

        #endregion

        #region methods

        void Awake()
        {
            if (manekin == null)
            {
                // RequireComponent guarantees a SkeletonAnimation on this GameObject.
                manekin = GetComponent<SkeletonAnimation>();
            }
        }

        public void Init(UserOutfit outfit)
        {
            this.outfit = outfit;
            this.outfit.RefreshAttribute();
        }

        /// <summary>
        /// If the key has no motion for this outfit, nothing plays and onComplete never fires.
        /// </summary>
        public void SetAnimation(string key, bool loop, Action onComplete)
        {
            ManekinMotionModel model = ManekinMotionModel.GetAnimation(key, this.outfit, false, false);
            if (model != null)
            {
                manekin.SetAnimation(model.Motion, loop, onComplete);
            }
        }

        /// <summary>
        /// Replaces whatever is playing on trackIndex with the looked-up motion.
        /// </summary>
        public void SetAnimation(int trackIndex, string key, bool loop)
        {
            ManekinMotionModel model = ManekinMotionModel.GetAnimation(key, this.outfit, false, false);
            if (model != null)
            {
                manekin.state.SetAnimation(trackIndex, model.Motion, loop);
            }
        }

        /// <summary>
        /// Queues the motion after the current entry on trackIndex, starting after delay seconds.
        /// </summary>
        public void AddAnimation(int trackIndex, string key, bool loop, float delay)
        {
            ManekinMotionModel model = ManekinMotionModel.GetAnimation(key, this.outfit, false, false);
            if (model != null)
            {
                manekin.state.AddAnimation(trackIndex, model.Motion, loop, delay);
            }
        }

        #endregion
    }
}
