/*
 * Tutorial pointing finger that holds its display info and its target marker. IsEnable is true
 * only when there is info that says show and a target that is active in the hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// チュートリアルで対象を指し示す指
	/// </summary>
	public class NaviFingerBase : MonoBehaviour
	{
		/// <summary>指の画像</summary>
		public GameObject texture;
		public Text messageText;
		public NaviFingerModel info;

		private NaviComponent navi;

		/// <summary>表示してよい状態か</summary>
		public bool IsEnable
		{
			get { return info != null && info.IsShow && navi != null && navi.gameObject.activeInHierarchy; }
		}

		public void SetNaviComponent(NaviComponent navi)
		{
			this.navi = navi;
		}

		/// <summary>指の情報を設定する. 位置をずらして文言を出し、画像はまだ隠しておく</summary>
		public void Init(NaviFingerModel info)
		{
			this.info = info;
			// The offset is added to the current position, so calling Init twice moves the finger
			// twice.
			transform.localPosition += new Vector3(info.X, info.Y, 0f);
			if (messageText != null)
			{
				messageText.text = info.Message;
			}
			// The image stays hidden until TextureEnable(true) is called.
			TextureEnable(false);
		}

		/// <summary>指の画像を出すか</summary>
		public void TextureEnable(bool enable)
		{
			if (texture != null)
			{
				texture.SetActive(enable);
			}
		}
	}
}
