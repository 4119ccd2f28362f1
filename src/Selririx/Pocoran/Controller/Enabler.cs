/*
 * Change shows or hides every non-null GameObject in targets. When the array is null or empty it
 * shows or hides this object instead.
 */
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 指定したオブジェクトを出し入れする(なければ自分)
	/// </summary>
	public class Enabler : MonoBehaviour
	{
		public GameObject[] targets = new GameObject[0];

		public void Change(bool enable)
		{
			if (targets == null || targets.Length == 0)
			{
				gameObject.SetActive(enable);
				return;
			}
			foreach (GameObject target in targets)
			{
				// Null entries are skipped, so empty slots in the inspector array do nothing.
				if (target != null)
				{
					target.SetActive(enable);
				}
			}
		}
	}
}
