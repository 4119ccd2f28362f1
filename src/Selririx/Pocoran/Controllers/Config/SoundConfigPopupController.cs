/*
 * Shows a sound settings popup whose two sliders start at the volume manager's current BGM and SE
 * levels. Each slider writes its changes straight back, so volume changes apply live. Closing, or
 * a click on the cover, saves the manager and then calls the caller's callback.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using UnityEngine.UI;
using UniRx;

namespace Selririx.Pocoran.Controllers.Config
{
    public class SoundConfigPopupController : BasePopup
    {
        public Slider bgmVolumeSlider;
        public Slider seVolumeSlider;

        public void SetInfo(Action onCancelAction)
        {
            var soundManager = ApplicationMonoBehaviour<VolumeSettingManager>.Instance.GetSoundManager();

            bgmVolumeSlider.value = ApplicationMonoBehaviour<VolumeSettingManager>.Instance.Bgm;
            seVolumeSlider.value = ApplicationMonoBehaviour<VolumeSettingManager>.Instance.Se;


            Action act = () =>
            {
                ApplicationMonoBehaviour<VolumeSettingManager>.Instance.Save();
                if (onCancelAction != null)
                {
                    onCancelAction();
                }
            };

            // The slider observable emits its current value on subscribe, which writes back the
            // value just read. AddTo ties both subscriptions to the popup's GameObject, so they
            // end when it is destroyed.
            bgmVolumeSlider.OnValueChangedAsObservable().Subscribe(a =>
                { ApplicationMonoBehaviour<VolumeSettingManager>.Instance.Bgm = a; }).AddTo(gameObject);

            seVolumeSlider.OnValueChangedAsObservable().Subscribe(a =>
                { ApplicationMonoBehaviour<VolumeSettingManager>.Instance.Se = a; }).AddTo(gameObject);

            SetAction(act);
            SetCoverClickedAction(act);

            Open();
        }

    }
}
