/*
 * Base component for decorations whose Initialize(FieldInitInfo) is a virtual hook with an empty
 * body. Subclasses override it to act on the field info at creation.
 */
using UnityEngine;
using Selririx.Pocoran.Model;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Utils;
using Flush = Selririx.Pocoran.Manager.LogManager.Flush;
using Log = Selririx.Framework.Selector<
	Selririx.Pocoran.Manager.LogManager.Flush,
	Selririx.Pocoran.Manager.LogManager.CommentOut
>;

namespace Selririx.Pocoran.Controller
{
	public class DecorationBaseController : CustomMonoBehaviour
	{

		/// <summary>
		/// 生成時の処理.
		/// </summary>
		/// <param name="info">Info.</param>
		public virtual void Initialize(FieldInitInfo info)
		{

		}
	}
}
