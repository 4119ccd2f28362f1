/*
 * A component that requires a SpriteRenderer and declares only an empty constructor.
 */
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	[RequireComponent (typeof(SpriteRenderer))]
	public class LightAnimationController : CustomMonoBehaviour
	{
		public LightAnimationController() {}
	}
}
