/*
 * Looks up an inspector-assigned canvas entry by its access key, so callers can reach the
 * RectTransform stored with it.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Utils;
using UnityEngine;

/// <summary>
/// 共用キャンバスを管理する
/// </summary>
namespace Selririx.Pocoran.Manager
{
    public class CommonCanvasManager : SingletonMonoBehaviour<CommonCanvasManager>
    {
        [SerializeField] private List<CommonCanvasInfo> commonCanvasInfo;

        /// <summary>
        /// キャンバス情報を取得する
        /// <param name="canvasAccessKey">取得するキャンバスのアクセスキー</param>
        /// </summary>
        public CommonCanvasInfo GetCommonCanvasInfo(string canvasAccessKey)
        {
            var tmpCanvasInfo = commonCanvasInfo;

            for (int i = 0; i < tmpCanvasInfo.Count; i++)
            {
                var tmpCanvas = tmpCanvasInfo[i];

                // Keys are compared with string equality. The first matching entry wins when keys
                // repeat, and null is returned when no entry matches.
                if (tmpCanvas.CanvasAccessKey == canvasAccessKey)
                {
                    return tmpCanvas;
                }
            }

            return null;
        }
    }

    /// <summary>どこから使われても対応できるキャンバスの情報</summary>
    [Serializable]
    public class CommonCanvasInfo
    {
        /// <summary>
        /// Both fields are set in the inspector and exposed read-only through the properties below.
        /// </summary>
        [SerializeField]
        private string canvasAccessKey;

        [SerializeField]
        private RectTransform rect;

        public string CanvasAccessKey { get { return canvasAccessKey; } }
        public RectTransform Rect { get { return rect; } }
    }
}
