/*
 * Per-type singleton whose static field is separate for each T. Instance fills it lazily: first by
 * searching the scene, then from a Resources prefab named after the type, and otherwise from a new
 * empty object. Awake lets the first copy to awaken claim the field and destroys the components of
 * later copies.
 */
using UnityEngine;

namespace Selririx.Framework
{
	/// <summary>
	/// シーン内で一つだけのコンポーネント.
	/// Instance はシーンにあるものを探し、なければ Resources の同名プレハブ(なければ空のオブジェクト)から作る
	/// </summary>
	public class SingletonMonoBehaviour<T> : CustomMonoBehaviour where T : MonoBehaviour
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				// Unity's overloaded == treats a destroyed instance as null, so the lookup runs
				// again after the instance is destroyed.
				if (instance == null)
				{
					instance = (T)FindObjectOfType(typeof(T));
					if (instance == null)
					{
						string name = typeof(T).Name;
						var prefab = Resources.Load<GameObject>(name);
						GameObject go = prefab != null ? Instantiate(prefab) : new GameObject();
						go.name = name;
						instance = go.GetComponent<T>();
						if (instance == null)
						{
							instance = go.AddComponent<T>();
						}
					}
				}
				return instance;
			}
		}

		/// <summary>インスタンスが存在するか(作らない)</summary>
		public static bool IsExistsInstance()
		{
			if (instance == null)
			{
				instance = (T)FindObjectOfType(typeof(T));
			}
			return instance != null;
		}

		protected virtual void Awake()
		{
			CheckInstance();
		}

		/// <summary>
		/// 自分がインスタンスになれるか. 既に別のものがあれば自分を破棄する
		/// </summary>
		protected bool CheckInstance()
		{
			if (instance == null)
			{
				instance = this as T;
				return true;
			}
			if (instance == this)
			{
				return true;
			}
			// Only this component is destroyed; its GameObject stays.
			Destroy(this);
			return false;
		}
	}
}
