/*
 * Opens toasts for the app through a singleton: both Create overloads forward to
 * BasicToast.Create. The toast goes on toastCanvas unless containerCanvas is given, and the
 * text-only overload uses basicToastPrefab with a 1-second default duration.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Selririx.Pocoran.Managers
{
    public class ToastManager : Framework.SingletonMonoBehaviour<ToastManager>
    {
        public Canvas toastCanvas;
        public Controllers.Common.BasicToast basicToastPrefab;

        public void Create<T>(T prefab, string text, float second, Action onClosedAction = null, Canvas containerCanvas = null) where T : Controllers.Common.BasicToast
        {
            Canvas targetCanvas = toastCanvas;
            if (containerCanvas != null)
            {
                targetCanvas = containerCanvas;
            }

            Controllers.Common.BasicToast.Create(prefab, text, second, targetCanvas, onClosedAction);
        }

        public void Create(string text, float second = 1f, Action onClosedAction = null, Canvas containerCanvas = null)
        {
            Create(basicToastPrefab, text, second, onClosedAction, containerCanvas);
        }
    }
}
