/*
 * Singleton that exposes scene-wide references through Instance, assigned in the Inspector: the
 * group controllers, the field map controller, two sound managers and three float values.
 */
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Controllers
{
	public class SceneRootReferences : SingletonMonoBehaviour<SceneRootReferences> 
	{
		#region Prefab
		/// <summary>
		/// 参照したいアニメーション要素.
		/// WARNING: 削除しないで
		/// </summary>
		[SerializeField]
		public NonTaskObjectGroupController nonTaskObjectGroupController;

		[SerializeField]
		public FieldMapController fieldMapController;

		[SerializeField]
		public DecorationGroupController decorationGroupController;

		[SerializeField]
		public VoteGroupController voteGroupController;

		[SerializeField]
		public ViewObjectGroupController viewObjectGroupController;

		[SerializeField]
		public SoundManager eventBGM;

		[SerializeField]
		public SoundManager anotherPlayBgm;

		[SerializeField]
		public float anotherPlayBgmX;

		[SerializeField]
		public float anotherPlayBgmY;

		[SerializeField]
		public float anotherPlayBgmZ;
		#endregion
	}
}
