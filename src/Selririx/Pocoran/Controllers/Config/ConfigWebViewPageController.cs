/*
 * Page that shows a URL in a web view placed in the scene, below the header, and hides it again
 * through onBackAction.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controllers.Config
{
	/// <summary>
	/// Web表示ページ。
	/// </summary>
	public class ConfigWebViewPageController : ConfigPageControllerBase
	{
		/// <summary>
		/// Web View。
		/// シーンに配置したものを使っていく。
		/// </summary>
		public WebViewObject webViewObject;

		/// <summary>
		/// ヘッダ。
		/// </summary>
		public RectTransform header;

		/// <summary>
		/// 表示するURLを指定する。
		/// </summary>
		/// <param name="url">URL。</param>
		public void Load(string url)
		{
			this.webViewObject.Init (null);
			var baseSize = this.header.sizeDelta;
			// The top margin is the header height scaled by Screen.height / 1920 in integer math;
			// a height of 160 on a 1080-pixel screen gives 90.
			this.webViewObject.SetMargins (0, (int)baseSize.y * Screen.height / 1920, 0, 0);
			this.webViewObject.LoadURL (url);
			this.webViewObject.SetVisibility (true);

			// 表示したWebViewを非表示にするアクションを、このページ終了時のアクションにセットする。
			this.onBackAction = () =>
			{
				this.webViewObject.SetVisibility (false);
			};
		}
	}
}
