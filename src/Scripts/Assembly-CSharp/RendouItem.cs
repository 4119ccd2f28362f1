using Selririx.Framework;
using UnityEngine;
using Selririx.Pocoran.Controllers.StartSelectCharacter;

namespace Selririx.Pocoran.Controller
{
	public class RendouItem : CustomMonoBehaviour
	{
		public RendouItem() {
		}
	}
}
