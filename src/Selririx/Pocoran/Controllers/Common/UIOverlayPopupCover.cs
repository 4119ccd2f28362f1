/*
 * Provides one shared cover for the area around popups. Instance returns the cached component,
 * else the first one found in the scene, else a fresh component on a new GameObject named after
 * the type. Awake removes any copy that is not Instance, then starts the cover observation
 * inherited from PopupCover.
 */
using System;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Common;

namespace Selririx.Pocoran.Controllers.Common
{
	// ポップアップ外側を覆うカバー
	public class UIOverlayPopupCover : PopupCover
	{
        // singleton pattern
        protected static UIOverlayPopupCover instance { get; set; }

        public static UIOverlayPopupCover Instance
        {
            get
            {
                if (instance == null)
                {
                    // シーン上からの取得を試みる
                    instance = (UIOverlayPopupCover)FindObjectOfType(typeof(UIOverlayPopupCover));

                    // シーンに生成されてなければ生成
                    if (instance == null)
                    {
                        Type type = typeof(UIOverlayPopupCover);
                        string name = type.ToString();
                        var g = new GameObject(name, type);
                        instance = g.GetComponent<UIOverlayPopupCover>();
                    }
                }
                return instance;
            }
        }

        // Called when the instances awake
        protected override void Awake ()
		{
            if (this != Instance)
            {
                // Destroy(this) removes only this component and leaves its GameObject in place.
                Destroy(this);
            }

            StartObserveCoverAction();
		}

	}

}
