/*
 * A menu button with two notice markers and a scene to open. ShowNotice and ShowSpecialNotice keep
 * a flag and show or hide the matching marker object when one is set. LoadScene turns the
 * serialized args into a string-keyed dictionary and asks SceneManager to load sceneName with it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// お知らせ印の付くメニューボタン. 押すと sceneName のシーンへ移る
	/// </summary>
	public class UINoticeButton : UIButtonBase<UINoticeButton>
	{
		/// <summary>お知らせ印</summary>
		public GameObject notice;
		/// <summary>特別なお知らせ印</summary>
		public GameObject specialNotice;
		/// <summary>押した時に移るシーン</summary>
		public SceneManager.SceneName sceneName;
		public NaviComponent navi;
		/// <summary>シーンへ渡す引数</summary>
		public List<KeyAndValue> args = new List<KeyAndValue>();

		/// <summary>シーンへ渡す引数の一つ</summary>
		[Serializable]
		public class KeyAndValue
		{
			public enum Send
			{
				STRING
			}

			public Send send;
			public string key;
			public string valueString;
		}

		private bool showNotice;
		private bool showSpecialNotice;

		public bool ShowNotice
		{
			get { return showNotice; }
			set
			{
				showNotice = value;
				if (notice != null)
				{
					notice.SetActive(value);
				}
			}
		}

		public bool ShowSpecialNotice
		{
			get { return showSpecialNotice; }
			set
			{
				showSpecialNotice = value;
				if (specialNotice != null)
				{
					specialNotice.SetActive(value);
				}
			}
		}

		/// <summary>このボタンのシーンへ移る</summary>
		public void LoadScene()
		{
			// NONE means the button has no scene, so nothing is loaded.
			if (sceneName == SceneManager.SceneName.NONE) return;
			var info = new Dictionary<string, object>();
			foreach (var arg in args)
			{
				// Only valueString is sent, whatever send holds. If a key appears twice, its last
				// value wins.
				info[arg.key] = arg.valueString;
			}
			SceneManager.Instance.Load(sceneName, info, SceneManager.SceneAnimation.FadeInOunt);
		}
	}
}
