/*
 * Abstract component base with no state of its own. Every subclass must implement a parameterless
 * Initialize, and all setup logic lives in those subclasses.
 */
using UniRx;
using UnityEngine;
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
	public abstract class TerritoryObjectBaseController : CustomMonoBehaviour
	{
		public abstract void Initialize();
	}
}
