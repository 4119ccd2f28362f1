/*
 * Implements a two-state switch. Releasing the pointer on the handle flips isOn, moves the handle
 * to the on or off anchor and swaps the background sprite, and SetOn, SetOff and SetOnOrOff apply
 * the same change from code. Listeners learn of changes by polling isOn, not through a callback.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Selririx.Pocoran.Triggers;
using Selririx.Framework;

namespace Selririx.Pocoran.Controllers.Config
{
    public class SlideToggle : CustomMonoBehaviour
    {
        public RectTransform handle;
        public Image backgroundImage;

        public Sprite onbackgroundSprite;
        public Sprite offbackgroundSprite;

        public RectTransform onHandlePoint;
        public RectTransform offHandlePoint;

        /// <summary>
        /// Starts off, but the visuals are updated only by SetOn, SetOff or a tap, so until then
        /// the prefab's own layout shows.
        /// </summary>
        bool isOn = false;

        private void Awake()
        {
            handle.OnPointerUpAsObservable().Subscribe(eventData =>
                {
                    isOn = !isOn;
                    if (isOn)
                    {
                        // World positions are copied, so the anchor objects can sit anywhere in
                        // the hierarchy.
                        handle.transform.position = onHandlePoint.position;
                        backgroundImage.sprite = onbackgroundSprite;
                    }
                    else
                    {
                        handle.transform.position = offHandlePoint.position;
                        backgroundImage.sprite = offbackgroundSprite;
                    }
                }
            );
        }

        public void SetOn()
        {
            isOn = true;
            handle.transform.position = onHandlePoint.position;
            backgroundImage.sprite = onbackgroundSprite;
        }

        public void SetOff()
        {
            isOn = false;
            handle.transform.position = offHandlePoint.position;
            backgroundImage.sprite = offbackgroundSprite;
        }

        public void SetOnOrOff(bool toggle)
        {
            if (toggle)
            {
                SetOn();
            }
            else
            {
                SetOff();
            }
        }

        public IObservable<bool> OnToggleChangeAsObservable()
        {
            // ObserveEveryValueChanged polls isOn once per frame and emits the current value
            // first; Skip(1) drops that first emission, so subscribers see only later flips. A
            // flip and flip-back within one frame emits nothing.
            return this.ObserveEveryValueChanged(x => x.isOn).Skip(1);
        }
    }
}
