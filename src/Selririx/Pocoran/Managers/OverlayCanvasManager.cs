/*
 * Keeps one overlay canvas per scene. Instance finds an existing one or instantiates the
 * SceneOverlayCanvas prefab from Resources, and any other copy destroys itself in Awake. Once the
 * canvas has a world camera, Update sets its sorting layer to ui_middle a single time.
 */
using Selririx.Framework;
using System;
using UnityEngine;

namespace Selririx.Pocoran.Managers
{
	public class OverlayCanvasManager : UIMonoBehaviour
	{
		public static OverlayCanvasManager Instance
		{
			get
			{
				if (OverlayCanvasManager.instance == null)
				{
					Type typeFromHandle = typeof(OverlayCanvasManager);
					OverlayCanvasManager.instance = (OverlayCanvasManager)FindObjectOfType(typeFromHandle);
					if (OverlayCanvasManager.instance == null)
					{
						OverlayCanvasManager.instance = UnityEngine.Object.Instantiate<OverlayCanvasManager>(Resources.Load<OverlayCanvasManager>("Prefabs/Common/SceneOverlayCanvas"));
					}
				}
				return OverlayCanvasManager.instance;
			}
		}

		private void Awake()
		{
			if (this != OverlayCanvasManager.Instance)
			{
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
			this.canvas = base.GetComponent<Canvas>();
		}

		private void Update()
		{
			if (!this.isSetSortingLayer && this.canvas != null && this.canvas.worldCamera != null)
			{
				this.canvas.sortingLayerName = "ui_middle";
				this.isSetSortingLayer = true;
			}
		}

		public void SetChild(GameObject child)
		{
			child.transform.SetParent(base.transform);
		}

		/// <summary>
		/// Checks only the immediate parent, so a deeper descendant of the canvas reports false.
		/// </summary>
		public bool IsParent(GameObject child)
		{
			OverlayCanvasManager component = child.transform.parent.GetComponent<OverlayCanvasManager>();
			return component != null;
		}

        public RectTransform currentPopupContainer;

        private Canvas canvas;

        private bool isSetSortingLayer;

		private static OverlayCanvasManager instance;
	}
}
