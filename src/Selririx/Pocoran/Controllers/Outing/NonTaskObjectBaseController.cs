using System;
using UnityEngine;
using Selririx.Pocoran.Controllers;
using UniRx;
using Selririx.Pocoran.Controller;

namespace Selririx.Pocoran.Controllers.Outing
{
	/// <summary>
	/// ノンタスクオブジェクト基底.
	/// </summary>
	public class NonTaskObjectBaseController : ActionObjectBaseController
	{
		/// <summary>
		/// 終了時に通知.
		/// </summary>
		/// <value>The on finish as observable.</value>
		public virtual System.IObservable<NonTaskObjectBaseController> OnFinishAsObservable
		{
			// Subclasses must assign this stream. Until they do, the getter returns null, so
			// subscribe only after the subclass has set it.
			get;
			protected set;
		}
		/// <summary>
		/// シーン固有のオブジェクトかどうか.
		/// </summary>
		/// <value><c>true</c> if this instance is scene object; otherwise, <c>false</c>.</value>
		public override bool IsSceneObject {
			get {
				// Every subclass reports true unless it overrides this again.
				return true;
			}
		}
		/// <summary>
		/// Id.
		/// </summary>
		/// <value>The identifier.</value>
		public virtual int Id {
			get;
			set;
		}
	}
}
