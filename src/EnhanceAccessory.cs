/*
 * Shows one accessory renderer chosen by level. Initialize hides every configured renderer, then
 * activates the setting with the highest level that does not exceed the given level.
 */
using Selririx.Framework;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
public class EnhanceAccessory : CustomMonoBehaviour
{
	[SerializeField]
	private List<EnhanceAccessorySetting> settings;
	private EnhanceAccessorySetting _currentSetting;
	public EnhanceAccessorySetting EnhanceAccessorySetting
	{
		get
		{
			return this._currentSetting;
		}
	}
	public void Initialize(long level)
	{
		// With settings sorted by descending level, the first match is the highest qualifying
		// level. For example, with levels 1, 5 and 10 and a requested level of 7, setting 5 is
		// chosen.
		List<EnhanceAccessorySetting> list = (from e in this.settings
		orderby e.level descending
		select e).ToList<EnhanceAccessorySetting>();
		for (int i = 0; i < list.Count; i++)
		{
			list[i].rendererObj.SetActive(false);
		}
		this._currentSetting = (from x in list
		where x.level <= level
		select x).FirstOrDefault<EnhanceAccessorySetting>();
		this._currentSetting.rendererObj.SetActive(true);
	}
}
