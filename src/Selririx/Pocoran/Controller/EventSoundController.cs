/*
 * Lowers the playing outing BGM while the camera is near an event sound source. Once the field map
 * reports it is initialised, the coroutine picks the event sound and the playing BGM out of all
 * SoundManager objects. It then rescales the BGM volume by camera distance on a timer, and
 * OnDestroy restores the configured volume.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;

using UniRx;

using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    public class EventSoundController : MonoBehaviour
    {
        public SoundManager.AudioName eventSoundName;

        SoundManager bgm;

        void Start()
        {
            StartCoroutine(ControllBGM());
        }

        void Update()
        {
        }
        
        IEnumerator ControllBGM()
        {
            yield return new WaitUntil(() => FieldMapController.Instance.IsInit);

            // An enum field left at its zero value falls back to Event_Bgm1_3D.
            if (eventSoundName == default(SoundManager.AudioName))
            {
                eventSoundName = SoundManager.AudioName.Event_Bgm1_3D;
            }

            SoundManager eventSound = null;
            // When several objects match the event name, the last one found wins. A sound matching
            // the event name is never taken as the BGM.
            foreach (SoundManager sound in FindObjectsOfType(typeof(SoundManager)))
            {
                if (sound.audioName.ToString().Contains(eventSoundName.ToString()))
                {
                    eventSound = sound;
                }
                else if (sound.audioName.ToString().Contains(SoundManager.AudioName.Bgm_Outing.ToString())
                    && sound.IsPlaying())
                {
                    bgm = sound;
                }
            }

            // Without both sounds nothing is scheduled, and the BGM keeps its volume. The volume
            // is read once here, so the loop ignores later setting changes. AddTo ties the
            // subscription to this object's lifetime.
            if (eventSound != null && bgm != null)
            {
                // めんどくさいのでcontainsを使ってる

                // BGM音量取得
                float savedVolume = VolumeSettingManager.Instance.Bgm;

                //500ms毎に処理を行う 

                Observable.Interval(System.TimeSpan.FromSeconds(0.5))
                    .Subscribe(_ =>
                    {
                        // Vector2.Distance ignores z. Within 20 units the volume falls linearly:
                        // distance 20 gives the full saved volume, 10 gives 0.9 of it and 0 gives
                        // 0.8 of it.
                        if (Vector2.Distance(eventSound.transform.position, Camera.main.transform.position) < 20)
                        {
                            bgm.audioSource.volume =
                                savedVolume * (1 - (20 - Vector2.Distance(eventSound.transform.position, Camera.main.transform.position)) / 100);
                        }
                        else
                        {
                            bgm.audioSource.volume = savedVolume;
                        }
                    })
                    .AddTo(gameObject);
            }
        }

        void OnDestroy()
        {
            // Runs only if a BGM was found, and restores the current setting rather than the value
            // captured at start.
            if (null != bgm)
            {
                bgm.audioSource.volume = VolumeSettingManager.Instance.Bgm;
            }
        }
    }
}
