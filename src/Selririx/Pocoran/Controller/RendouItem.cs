/*
 * An empty component derived from CustomMonoBehaviour, with an empty public constructor and no
 * members of its own.
 */
using Selririx.Framework;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	public class RendouItem : CustomMonoBehaviour
	{
		public RendouItem() {
		}
	}
}
