/*
 * Passes the field init info to every DecorationBundleController that GetComponentsInChildren
 * returns, including one on this object.
 */
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
	public class DecorationGroupController : CustomMonoBehaviour
	{

		public void Initialize(
			FieldInitInfo info
		)
		{
			var dbcs = GetComponentsInChildren<DecorationBundleController>();
			foreach ( var dbc in dbcs ) {
				dbc.Initialize( info );
			}
		}

	}
}
