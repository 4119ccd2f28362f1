/*
 * Serializable holder for a label image and an item image component, with no behavior of its own.
 */
using UnityEngine;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine.UI;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Controllers.Shop;
using UniRx;

namespace Selririx.Pocoran.Controllers.Shop
{
	[System.Serializable]
	public class EvolutionItem : Selririx.Framework.UIMonoBehaviour
	{
		public Image imgEvolutionLabel;
		public UIImageItem imgEvolutionItem;
	}
}
