/*
 * Holds one base URL and a list of bundle entries. SetBaseUrl pushes that URL into every entry so
 * each one can build its own server path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	[Serializable]
	public class AssetBundlePlaceInfo
	{
	    public string baseUrl;

	    public List<AssetBundleInfo> bundles;

		public AssetBundlePlaceInfo()
		{
		}

		/// <summary>
		/// Overwrites each entry's baseUrl; bundles must be non-null, and an empty list changes
		/// nothing.
		/// </summary>
		public void SetBaseUrl()
		{
	    	foreach( var t in bundles )
	        {
	        	t.baseUrl = baseUrl;
	        }
		}

		public static string GetPlatformName()
		{
			string name = Application.platform.ToString();
			name = "Android";
			return name.ToLower();
		}
	}
}
