/*
 * A tab button whose selected state is read from its sprite: IsSelect is true while the button
 * shows selectedImage. Setting IsSelect swaps the sprite and updates the NaviComponent. When
 * selecting, it also logs a tab click through ColomeGAUtil, using the selected sprite's name as
 * the label.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Controllers.Friend
{
    public class UITabButtonController : UIMonoBehaviour {

        /* Editor Properties */
        public UnityEngine.UI.Button button;
        public UnityEngine.Sprite normalImage;
        public UnityEngine.Sprite selectedImage;

        /* Properties */
        public bool IsSelect
        {
            get
            {
                return button.image.sprite == selectedImage;
            }
            set
            {
                button.image.sprite = value ? selectedImage : normalImage;
                // This runs on every assignment, including false, so deselecting restores the
                // navigation marker.
                SetNaviComponent(value);
                if (value)
                {
                    ColomeGAUtil.LogEventWithCustomDim(ColomeGAEvent.Category.Tab.ToString(), ColomeGAEvent.Action.Click.ToString(), selectedImage.name);
                }
            }
        }

        /* Private Properties */
        NaviComponent navi;

        /* Public Methods */
        public void SetNaviComponent(bool value)
        {
            // After a selection destroys the component, Unity's null check on the field becomes
            // true, so a later deselect adds a fresh NaviComponent.
            if (this.navi == null) { this.navi = GetOrAddComponent<NaviComponent>(this.gameObject); }
            if (value)
            {
                // 選択されていたら非表示にしたいので
                if (this.navi != null) { UnityEngine.Object.Destroy(this.navi); }
            }
            else
            {
                // The id comes from the lowercased object name; for example, an object named
                // "Home" gives "tab_home". It is reassigned only when it differs from the current
                // one.
                string targetId = "tab_" + this.name.ToLower();

                if (this.navi.targetId != targetId)
                {
                    this.navi.SetTargetId(targetId);
                }
            }
        }
    }
}
