/*
 * A PopupCover that starts the inherited cover observation in Awake, with no check for other
 * copies.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Utils;
using UnityEngine;

namespace Selririx.Pocoran.Controllers.Common
{
	public class UIOverlayPopupCoverController : PopupCover
	{
        // Called when the instances awake
        protected override void Awake ()
		{
            StartObserveCoverAction();
		}
	}
}
