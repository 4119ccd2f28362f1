/*
 * A light switch button keeps the LightSwitchController and the ImageSelector on the same index, 0
 * for on and 1 for off.
 */
using Selririx.Pocoran.Controllers.Common;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    public class UILightButtonController : UICommonButton
    {
	    private const int SWITCH_ON_INDEX  = 0;
	    private const int SWITCH_OFF_INDEX = 1;

	    public LightSwitchController controller;
        public ImageSelector images;

        public void SetSwitchState(bool isOn = true)
        {
            var index        = isOn ? SWITCH_ON_INDEX : SWITCH_OFF_INDEX;
	        controller.Change(index);
	        images.Set(index);
        }

	    /// <summary>押された時のアクションを付ける</summary>
	    public void Setup(System.Action<UILightButtonController> onTap)
	    {
		    // Replaces the inherited action; its argument is ignored and this button is passed
		    // instead.
		    action = _ => onTap(this);
	    }

	    public bool IsLightOn()
	    {
		    // Reads state back from the controller, so it reflects the last change made there.
		    return controller.index == SWITCH_ON_INDEX;
	    }
    }
}
