/*
 * Debug sound-list button that carries a SoundManager on the same object; RequireComponent adds
 * one when the button is added in the editor. Manager fetches that component on first use and
 * caches it.
 */
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.DebugScene
{
    [RequireComponent(typeof(SoundManager))]
    public class DebugSoundButton : UICommonButton
    {
        public Text title;

        SoundManager soundManager = null;

        public SoundManager Manager
        {
            get
            {
                if (soundManager == null)
                {
                    soundManager = GetComponent<SoundManager>();
                }
                return soundManager;
            }
        }
    }
}
