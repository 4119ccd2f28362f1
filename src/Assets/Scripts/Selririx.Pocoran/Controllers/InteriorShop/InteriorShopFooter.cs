using UnityEngine;
using UnityEngine.UI;

using Selririx.Framework;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers.Dialogs;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Template.Shop;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Items;

namespace Selririx.Pocoran.Controllers.InteriorShop
{
	public class InteriorShopFooter : UIMonoBehaviour
	{
	}
}
