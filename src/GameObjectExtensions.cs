/*
 * Extension methods on GameObject: one reports activeInHierarchy, so a parent's state counts too,
 * and the other sets a layer on an object and all its descendants.
 */
using UnityEngine;

/// <summary>
/// GameObject の拡張. どの名前空間からも使えるよう、名前空間の外に置く
/// </summary>
public static class GameObjectExtensions
{
	/// <summary>シーンの中で実際に動いているか(親も含めて有効か)</summary>
	public static bool GetActive(this GameObject gameObject)
	{
		return gameObject.activeInHierarchy;
	}

	/// <summary>自分と子孫すべてのレイヤーを layer にする</summary>
	public static void SetLayerRecursive(this GameObject gameObject, int layer)
	{
		gameObject.layer = layer;
		foreach (Transform child in gameObject.transform)
		{
			// Each child sets its own layer and then recurses into its own children, so
			// grandchildren are reached too.
			child.gameObject.SetLayerRecursive(layer);
		}
	}
}
