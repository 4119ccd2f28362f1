/*
 * Footer component for the interior shop with no members beyond its base class.
 */
using UnityEngine;
using UnityEngine.UI;

using Selririx.Framework;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Controllers.Common;

namespace Selririx.Pocoran.Controllers.InteriorShop
{
	public class InteriorShopFooter : UIMonoBehaviour
	{
	}
}
