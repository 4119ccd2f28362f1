/*
 * A button cell that holds a menu entry's label and event name. Init stores the given Data and,
 * when a label text component is assigned, shows the label in it.
 */
using System;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine.Events;

namespace Selririx.Pocoran.Controller
{
    public class ConfigCellController : UICommonButton
    {
        /// <summary>
        /// メニュー項目の表示名と、選んだ時に送るイベント.
        /// </summary>
        [Serializable]
        public class Data
        {
            public string label;
            public string fsmEvent;
        }

        public UnityEvent method;

        public Data data;

        public void Init(Data data)
        {
            this.data = data;
            // txtLabel comes from UICommonButton. When it is missing, Init only stores the data.
            if (txtLabel != null)
            {
                txtLabel.text = data.label;
            }
        }
    }
}
