/*
 * Makes a per-type singleton component that is kept across scene loads, but only when it wins the
 * instance check and has no parent.
 */
using UnityEngine;

namespace Selririx.Framework
{
	/// <summary>
	/// アプリケーションで一つだけのコンポーネント. シーンを切り替えても破棄されない
	/// </summary>
	public class ApplicationMonoBehaviour<T> : SingletonMonoBehaviour<T> where T : MonoBehaviour
	{
		protected override void Awake()
		{
			if (CheckInstance() && transform.parent == null)
			{
				DontDestroyOnLoad(gameObject);
			}
		}
	}
}
