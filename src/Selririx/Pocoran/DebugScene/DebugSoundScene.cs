/*
 * Debug scene that creates one button per SoundManager.AudioName at Awake, sorted into BGM, jingle
 * and SE containers by name. Each button's SoundManager gets a cue sheet and audio name, and
 * pressing it plays that audio. A BGM button first stops the BGM button pressed before it, tracked
 * in currentBgmButton.
 */
using System;
using UnityEngine;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.DebugScene
{
    public class DebugSoundScene : MonoBehaviour
    {
        public DebugSoundButton prefab;
        public RectTransform bgmContainer;
        public RectTransform seContainer;
        public RectTransform jingleContainer;
        public DebugSoundButton currentBgmButton;

        void Awake()
        {
            foreach (SoundManager.AudioName name in Enum.GetValues(typeof(SoundManager.AudioName)))
            {
                var nameString = name.ToString();
                RectTransform rect = null; // コンテナ指定
                var cs = SoundManager.CueSheet.BGM; // csを保持

                // Any name containing "Bgm" goes to BGM, the five listed names go to jingles,
                // "NotSelected" gets no button, and everything else goes to SE.
                if (nameString.Contains("Bgm")) // BGM
                {
                    rect = bgmContainer;
                    cs = SoundManager.CueSheet.BGM;
                }
                else if ( nameString.Equals("QuestGeneration")  || // ジングル
                          nameString.Equals("LevelUp")          ||
                          nameString.Equals("QuestClear")       ||
                          nameString.Equals("Evolution_Open")   || 
                          nameString.Equals("Gacha_GetItem_Sr") )
                {
                    rect = jingleContainer;
                    cs = SoundManager.CueSheet.JINGLE;
                }
                else if (nameString.Equals("NotSelected")) // SE以外
                {
                    continue;
                }
                else // SE
                {
                    rect = seContainer;
                    cs = SoundManager.CueSheet.SE;
                }

                // rect stays null only when the matching container is not assigned in the
                // Inspector; that name is then skipped.
                if (rect == null)
                {
                    continue;
                }

                var btn = Instantiate(prefab);
                btn.transform.SetParent(rect);
                // SetParent keeps the world transform by default, so the scale is reset to match
                // the new parent.
                btn.transform.localScale = Vector2.one;
                btn.Manager.cueSheet = cs;
                btn.Manager.audioName = name;
                btn.title.text = name.ToString();

                Action<DebugSoundButton> lam = (DebugSoundButton button) =>
                {
                    // btn is declared inside the loop, so each lambda checks the cue sheet of its
                    // own button.
                    if (btn.Manager.cueSheet == SoundManager.CueSheet.BGM)
                    {
                        if (currentBgmButton != null)
                        {
                            // Only BGM stops the previous one; SE and jingle playback can overlap.
                            currentBgmButton.Manager.Stop();
                        }
                        currentBgmButton = button;
                    }
                    button.Manager.PlayOnAnimationEvent(button.Manager.audioName);
                };
                btn.SetAction(lam);
            }
        }
    }
}
