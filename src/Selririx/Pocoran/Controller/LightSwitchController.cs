/*
 * Steps through a list of light effect entries and passes the chosen one to any
 * LightSystemController in the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selririx.Framework;
using Selririx.Pocoran.Model;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	public class LightSwitchController : CustomMonoBehaviour
	{

		public int index;

		public List<LightEffectMasterData> datas = new List<LightEffectMasterData>();

		void Start()
		{
			// Toggling enabled runs the kit's OnDisable and then its OnEnable.
			var kit = GetComponent<Prime31.SpriteLightKit>();
			if (kit != null)
			{
				kit.enabled = false;
				kit.enabled = true;
			}
		}

		public void Change()
		{
			// The index wraps around: with three entries, index 2 advances to 0.
			index++;
			if (index >= datas.Count)
			{
				index = 0;
			}

			Change(datas[index]);
		}

		public void Change(int index)
		{
			this.index = index;
			Change(datas[index]);
		}

		public void Change(LightEffectMasterData data)
		{
			var light = FindObjectOfType<LightSystemController>();
			if (light != null)
			{
				light.SetInfo(data);
			}
		}
	}
}
