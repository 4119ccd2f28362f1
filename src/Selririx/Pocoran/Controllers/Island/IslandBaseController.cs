/*
 * Places one island base in the garden. Initialize stores the base's position and parent, pushes
 * every child sprite behind islands further along x+y, initialises each connector, and writes the
 * island's cells into the shared GridManager. OpenGridTile first marks a square around the base as
 * open ground, then overwrites the cells listed in islandBaseGridData as occupied, so the occupied
 * cells win. ApplyConnectSettings is called separately and sets each of the four named connector
 * children to full land or small land.
 */
using UnityEngine;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Models.Island;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Utils; 
using Selririx.Pocoran.Common;

namespace Selririx.Pocoran.Controllers.Island
{
	public class IslandBaseController : Selririx.Framework.CustomMonoBehaviour
	{
		// アイランドの座標
		public Selririx.Pocoran.Models.IsometricPosition isometricPosition;

		public SpriteRenderer islandBaseSpriteRender;
		public IslandBaseGridData islandBaseGridData;

		public List<IslandConnectorController> connectorControllers;
		public IslandBaseParentController islandBaseParentController;

		private int OrderInLayerDefaultValue;
		/// <summary>
		/// Side of the square cleared by OpenGridTile; the loops run 0..30 inclusive, so 31 by 31 =
		/// 961 cells are centred on the base.
		/// </summary>
		private static readonly int ISLAND_BASE_OPENG_GRID_RANGE = 30;
		public GardenRangeData gardenRangeData;

		public void Initialize(long islandId, IsometricPosition isopos,IslandBaseParentController parentController,  bool canEdit)
		{
			islandBaseParentController = parentController;

			isometricPosition = isopos;
			
			int sortingOrderSubAdder = CalcOrderInLayerDefault (isopos);
			SpriteRenderer[] spriterenderers = GetComponentsInChildren<SpriteRenderer>();

			foreach (SpriteRenderer spriteRenderer in spriterenderers){
				// Shifts each renderer's order instead of replacing it, so the prefab's own
				// relative layering among its children is kept.
				spriteRenderer.sortingOrder += sortingOrderSubAdder;
			}

			connectorControllers.ForEach(e =>
				{
					e.Initialize(isometricPosition, canEdit);
				});
			OpenGridTile(gardenRangeData.ToFieldRange());
		}

		public void ApplyConnectSettings(bool hasRightUp, bool hasLeftUp, bool hasRightLow, bool hasLeftLow)
		{
			Dictionary<string, ConnectState> connectElementNamesAndConnectStatus = new Dictionary<string, ConnectState>();

			if (hasRightUp)
			{
				connectElementNamesAndConnectStatus.Add("IslandConnectorUpRight", ConnectState.ConnectLand);
			}
			else
			{
				connectElementNamesAndConnectStatus.Add("IslandConnectorUpRight", ConnectState.ConnectSmallLand);
			}
			if (hasLeftUp)
			{
				connectElementNamesAndConnectStatus.Add("IslandConnectorUpLeft", ConnectState.ConnectLand);
			}
			else{
				connectElementNamesAndConnectStatus.Add("IslandConnectorUpLeft", ConnectState.ConnectSmallLand);
			}
			if (hasRightLow)
			{
				connectElementNamesAndConnectStatus.Add("IslandConnectorLowRight", ConnectState.ConnectLand);
			}
			else
			{
				connectElementNamesAndConnectStatus.Add("IslandConnectorLowRight", ConnectState.ConnectSmallLand);
			}
			if (hasLeftLow)
			{
				connectElementNamesAndConnectStatus.Add("IslandConnectorLowLeft", ConnectState.ConnectLand);
			}
			else{
				connectElementNamesAndConnectStatus.Add("IslandConnectorLowLeft", ConnectState.ConnectSmallLand);
			}

			IslandConnectorController[] islandConnectorControllerList = GetComponentsInChildren<IslandConnectorController>();
			foreach(IslandConnectorController islandConnectorController in islandConnectorControllerList){
				foreach(string connectElementName in connectElementNamesAndConnectStatus.Keys){
					if (connectElementName == islandConnectorController.name)
					{
						ConnectState connectStatus = connectElementNamesAndConnectStatus[connectElementName];
						// Connectors are matched by GameObject name, so any with other names keep
						// their state. ForceNotify makes subscribers react even when the state is
						// unchanged.
						islandConnectorController.currentStateRP.SetValueAndForceNotify(connectStatus);
					}
				}
			}
		}

		private int CalcOrderInLayerDefault(IsometricPosition isopos)
		{
			// The order drops by 10 for each whole island span along x+y. With a span of 10, x+y =
			// 25 gives 25 / 10 = 2 and an offset of -20. Integer division truncates toward zero,
			// so x+y = -5 gives 0.
			int sumIsoPos = isopos.x + isopos.y;
			if (sumIsoPos == 0) {
				return 0;
			}

			int sortingOrderSubAdder = (sumIsoPos / GlobalSettings.IsometricSpanOfIsland) * -10;

			return sortingOrderSubAdder;
		}

		private void OpenGridTile(FieldRange range)
		{
			var originalPosition = Selririx.Pocoran.Utils.IsometricUtil.WorldToIsometricPoint(transform.position);
			// Corner of the square: with a range of 30 it starts 15 cells back on x and y, so the
			// loops cover -15..+15 around the base.
			var rangePosition = originalPosition - new IsometricPosition(ISLAND_BASE_OPENG_GRID_RANGE / 2, ISLAND_BASE_OPENG_GRID_RANGE / 2);

			var stateAsOpen = new GridState(isExist: false, canStandOn: true, canPutOn: true);
			for (int num_x = 0; num_x <= ISLAND_BASE_OPENG_GRID_RANGE; num_x++)
			{
				for (int num_y = 0; num_y <= ISLAND_BASE_OPENG_GRID_RANGE; num_y++)
				{
					IsometricPosition isopos = rangePosition + new IsometricPosition(num_x, num_y);
					SingletonMonoBehaviour<GridManager>.Instance.SetState(isopos, stateAsOpen);
				}
			}

			var stateAsClose = new GridState(isExist: true);
			// Runs after the open pass so these cells end up closed. Their stored coordinates are
			// local to the base and are offset by its grid position.
			islandBaseGridData.datas.ForEach(e =>
			{
				var localIsometric = new IsometricPosition(e.x, e.y, e.z);
				var position = localIsometric + originalPosition;
				SingletonMonoBehaviour<GridManager>.Instance.SetState(position, stateAsClose);
			});
		}
	}
}
