/*
 * Attaches one TutorialManekinData to a prefab; the field starts as a new, non-null instance.
 */
using UnityEngine;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// チュートリアルで並べる見本のまねきん(プレハブごとにデータを持つ)
	/// </summary>
	public class TutorialManekin : MonoBehaviour
	{
		public TutorialManekinData tutorialManekinData = new TutorialManekinData();
	}
}
