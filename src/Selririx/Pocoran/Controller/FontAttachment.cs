/*
 * Swaps the Text font on this object for the popup manager's FontB at start. Without a Text
 * component it does nothing.
 */
using Selririx.Framework;
using Selririx.Pocoran.Managers;

using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    public class FontAttachment : MonoBehaviour
    {
        void Start()
        {
            Text text = GetComponent<Text>();
            if (text != null)
            {
                text.font = PopupManager.Instance.FontB;
            }
        }
    }
}
