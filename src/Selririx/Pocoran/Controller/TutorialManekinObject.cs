/*
 * Scene-configured sample mannequin data. The group controller's SetInfos uses each list position
 * as the mannequin key.
 */
using System.Collections.Generic;
using UnityEngine;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 最初のアバター選びで並べる見本のまねきんのデータ(シーンで設定)
	/// </summary>
	public class TutorialManekinObject : MonoBehaviour
	{
		public List<TutorialManekinData> datas = new List<TutorialManekinData>();
	}
}
