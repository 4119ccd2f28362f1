/*
 * Marks an object as a tutorial finger target. SetTargetId records the id and registers this
 * object with the finger manager, and destruction unregisters it if the manager still exists.
 * Awake treats the object as a world object unless its transform is a RectTransform.
 */
using UnityEngine;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// チュートリアルの指で指し示す対象の印. targetId が指の情報の TargetId と一致すると指が付く
	/// </summary>
	public class NaviComponent : MonoBehaviour
	{
		public string targetId;
		/// <summary>UI ではなくワールドのオブジェクトか</summary>
		public bool isWorldBehaviour;
		/// <summary>付いている指</summary>
		public NaviFingerBase finger;

		private void Awake()
		{
			isWorldBehaviour = !(transform is RectTransform);
		}

		/// <summary>対象IDを設定して指の管理に登録する</summary>
		public void SetTargetId(string targetId)
		{
			this.targetId = targetId;
			TutorialFingerManager.Instance.Add(this);
		}

		private void OnDestroy()
		{
			if (TutorialFingerManager.IsExistsInstance())
			{
				TutorialFingerManager.Instance.Remove(this);
			}
		}
	}
}
