/*
 * Holds the DragObject whose drag stream KadanWateringPopup observes to water a touched bed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Selririx.Framework;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Triggers;

namespace Selririx.Pocoran.Controller
{
	public class WateringButton: UIMonoBehaviour
	{
		public DragObject dragObject;
	}
}
