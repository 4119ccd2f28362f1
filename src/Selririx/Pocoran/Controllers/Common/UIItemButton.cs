using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common {
    /// <summary>
	/// UIItemButton.
	/// </summary>
	public class UIItemButton : UICommonButton {
		/// <summary>
		/// The data.
		/// </summary>
		public Dictionary<string,object> data;

		/// <summary>
		/// @biref 初期化.
		/// </summary>
		/// <param name="data">Data.</param>
		public virtual void Init(Dictionary<string,object> data) {
			this.data = data;
		}

		/// <summary>
		/// @biref 可視化領域更新.
		/// </summary>
		public virtual void Refresh (){
			// Runs Init again with the stored data, so a subclass that overrides Init redraws from
			// it.
			Init (data);
		}
	}
}
