using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controllers.Config
{
	/// <summary>
    /// 設定ページのコントローラーベース。
    /// </summary>
	public abstract class ConfigPageControllerBase : Selririx.Framework.UIMonoBehaviour
	{
		/// <summary>
		/// タイトル。
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// 終了。
		/// </summary>
		public System.Action onBackAction;

        
    }

}
