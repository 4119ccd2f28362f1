/*
 * Static queries about the active Unity scene and the objects in it. Scene checks compare the
 * active scene's name with a SceneName value's ToString, so each enum name must match a scene name
 * exactly. Object lookups call FindObjectsOfType each time, which scans the whole scene anew and
 * returns only active objects.
 */
using System.Collections.Generic;
using UnityEngine;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Util
{
	/// <summary>
	/// 今のシーンについての問い合わせ(どのシーンか、脳みその FSM、プレイヤー、置かれたアイテム)
	/// </summary>
	public static class ColomeUtil
	{
		private static string ActiveSceneName
		{
			get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; }
		}

		public static bool IsScene(SceneManager.SceneName sceneName)
		{
			return IsScene(sceneName.ToString());
		}

		public static bool IsScene(string sceneName)
		{
			return ActiveSceneName == sceneName;
		}

		/// <summary>自分の部屋・庭(編集を含む)か</summary>
		public static bool IsMyScene()
		{
			// Edit scenes count as the player's own scenes.
			return IsScene(SceneManager.SceneName.Room) || IsScene(SceneManager.SceneName.Garden) || IsEditScene();
		}

		/// <summary>他の人の部屋・庭か</summary>
		public static bool IsOthersScene()
		{
			return IsScene(SceneManager.SceneName.OtherRoom) || IsScene(SceneManager.SceneName.OtherGarden);
		}

		public static bool IsEditScene()
		{
			return IsScene(SceneManager.SceneName.RoomEdit) || IsScene(SceneManager.SceneName.GardenEdit);
		}

		public static bool IsFieldScene()
		{
			return IsScene(SceneManager.SceneName.field);
		}

		/// <summary>今のシーンの脳みその FSM</summary>
		public static PlayMakerFSM GetCurrentBrainFsm()
		{
			// Returns the first FSM whose GameObject also has a component whose type name ends in
			// "Brain". Unity does not fix the search order, so with several matches the pick is
			// arbitrary; null means none was found.
			foreach (PlayMakerFSM fsm in Object.FindObjectsOfType<PlayMakerFSM>())
			{
				foreach (MonoBehaviour behaviour in fsm.GetComponents<MonoBehaviour>())
				{
					if (behaviour != null && behaviour.GetType().Name.EndsWith("Brain"))
					{
						return fsm;
					}
				}
			}
			return null;
		}

		/// <summary>このシーンの自分のプレイヤー</summary>
		public static PlayerBase GetMyPlayer()
		{
			// Returns the first PlayerBase found, or null when the scene has none.
			return Object.FindObjectOfType<PlayerBase>();
		}

		/// <summary>このシーンに置かれたアイテム</summary>
		public static List<GridItemController> GetGridItemList()
		{
			return new List<GridItemController>(Object.FindObjectsOfType<GridItemController>());
		}

		public static GridItemController GetGridItemController(GridItem gridItem)
		{
			// Builds a fresh list each call and returns null if no controller's gridItem equals
			// the argument.
			return GetGridItemList().Find(a => a.gridItem == gridItem);
		}

		/// <summary>置かれたアイテムがすべて準備できたか</summary>
		public static bool IsInitAllGridItems()
		{
			// TrueForAll on an empty list is true, so a scene with no items counts as ready.
			return GetGridItemList().TrueForAll(a => a.IsInit);
		}

		/// <summary>min 以上 max 未満の乱数</summary>
		public static int Random(int min, int max)
		{
			// Unity's integer Range excludes max: Random(0, 3) returns 0, 1 or 2, and equal min
			// and max return min.
			return UnityEngine.Random.Range(min, max);
		}
	}
}
