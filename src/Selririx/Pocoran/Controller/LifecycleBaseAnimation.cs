/*
 * Plays the legacy Animation's open, default and close clips in order, using the open and close
 * clip lengths as delays. Opening plays the open clip and then the default clip from a coroutine.
 * Closing plays the close clip and, when a callback is given, runs it after that clip's length.
 * PlaySafe skips empty clip names.
 */
using System;
using System.Collections;
using Selririx.Framework;
using Selririx.Pocoran.Utils;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    public class LifecycleBaseAnimation: CustomMonoBehaviour
    {
        [SerializeField]
        public Animation lifecycleAnimation;

        [SerializeField]
        private string openAnimationName;

        [SerializeField]
        private string defaultAnimationName;

        [SerializeField]
        private string closeAnimationName;

        /// <summary>
        /// With no open clip, the default clip starts at once. Otherwise it starts after the open
        /// clip's length, so a 0.5 s open clip delays it by 0.5 s.
        /// </summary>
        public void PlayInstantiateAnimation()
        {
            if (openAnimationName.IsNullOrEmpty())
            {
                PlaySafe(defaultAnimationName);
                return;
            }

            PlaySafe(openAnimationName);

            float delaySecond = lifecycleAnimation.GetClip(openAnimationName).length;

            StartCoroutine(DelayPlay(defaultAnimationName, delaySecond));
        }

        /// <summary>
        /// Without a callback, the close clip just plays if it is named. With a callback and no
        /// close clip, the callback runs at once; otherwise it runs after the close clip's length.
        /// </summary>
        public void PlayDestoryAnimation(Action destoryAction = null)
        {
            if (destoryAction == null)
            {
                PlaySafe(closeAnimationName);
                return;
            }

            if (closeAnimationName.IsNullOrEmpty())
            {
                destoryAction();
                return;
            }

            PlaySafe(closeAnimationName);

            float delaySecond = lifecycleAnimation.GetClip(closeAnimationName).length;

            StartCoroutine(DelayAction(destoryAction, delaySecond));
        }

        private void PlaySafe(string animationName)
        {
            if (animationName.IsNullOrEmpty())
            {
                return;
            }

            lifecycleAnimation.Play(animationName);
        }

        private IEnumerator DelayPlay(string animationName, float delaySecond)
        {
            yield return new WaitForSeconds(delaySecond);

            PlaySafe(animationName);
        }

        private IEnumerator DelayAction(Action action, float delaySecond)
        {
            yield return new WaitForSeconds(delaySecond);

            action();
        }
    }
}
