/*
 * Exposes the renderer's sorting order as SortingOrder; neither Initialize overload changes any
 * state.
 */
using Selririx.Pocoran.Models;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	public class OutingObstacleController : TerritoryObjectBaseController
	{
		public int SortingOrder
		{
			get
			{
				return renderer.sortingOrder;
			}
			set
			{
				renderer.sortingOrder = value;
			}
		}

		public void Initialize(TerritoryModel data)
		{
		}

		public override void Initialize()
		{
		}
	}
}
