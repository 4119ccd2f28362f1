using Selririx.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Manager
{
    public class EffectBackgroundCanvasManager : SingletonMonoBehaviour<EffectBackgroundCanvasManager>
    {
        public Image cover;

        // Use this for initialization
        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
            // Checked every frame so the cover is shown exactly while the effect panel is active.
            cover.enabled = SingletonMonoBehaviour<EffectManager>.Instance.panel.gameObject.activeSelf;
        }
    }
}
