/*
 * Makes a popup use the cover owned by its overlay canvas manager rather than the shared one. When
 * the popup ends, it destroys that manager and drops the reference. OnDestroy is overridden with
 * an empty body, so the base OnDestroy does not run here.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common
{
    public class PopupOverlayBase : BasePopup
    {   
        public OverlayPopupCanvasManager overlayPopupCanvasManager { get; set; }
        protected override PopupCover cover
        {
            get
            {
                return overlayPopupCanvasManager.overlayPopupCoverController;
            }
        }

        protected override void OnEnd()
        {
            overlayPopupCanvasManager.Destroy();
            overlayPopupCanvasManager = null;
        }

        protected override void OnDestroy()
        {
            //Do nothing
        }
    }
}
