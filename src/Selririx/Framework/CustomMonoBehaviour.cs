/*
 * Base component holding renderer references set in the scene, plus a helper that returns a target
 * object's existing component of a type or adds one when it has none.
 */
using UnityEngine;

namespace Selririx.Framework
{
	/// <summary>
	/// プロジェクト共通の MonoBehaviour
	/// </summary>
	public class CustomMonoBehaviour : MonoBehaviour
	{
		/// <summary>描画するレンダラー(シーンで設定される)</summary>
		[SerializeField] public Renderer renderer;
		[SerializeField] protected Renderer[] renderers;

		/// <summary>
		/// コンポーネントを取得. なければ追加する
		/// </summary>
		public T GetOrAddComponent<T>(GameObject target) where T : Component
		{
			T component = target.GetComponent<T>();
			if (component == null)
			{
				component = target.AddComponent<T>();
			}
			return component;
		}
	}
}
