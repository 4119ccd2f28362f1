/*
 * Holds the canvas and buttons of the editing panel for a touched item. Initialize must run before
 * the four click streams are read, since it creates them from the buttons. The other methods show,
 * hide or toggle the canvas, move the panel and report whether an item is selected.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Controllers {
    public class TerritoryItemGUIControllerBase : CustomMonoBehaviour
    {
      public Canvas canvas;
      public GameObject uIpanel;
      public Button placeButton;
      public Button deleteButton;
      public Button cancelButton;
      public Button turnButton;
      public MoveableItemControllerBase touchedMoveableItemController;
      public SkeletonAnimation errorMessage;
      public Image ArrowUR;
      public Image ArrowUL;
      public Image ArrowRR;
      public Image ArrowRL;

      public IObservable<Unit> PlaceButtonClickObservable { get; private set; }

      public IObservable<Unit> DeleteButtonClickObservable { get; private set; }

      public IObservable<Unit> CancelButtonClickObservable { get; private set; }

      public IObservable<Unit> TurnButtonClickObservable { get; private set; }

      public void Initialize()
      {
        PlaceButtonClickObservable = placeButton.OnClickAsObservable();
        DeleteButtonClickObservable = deleteButton.OnClickAsObservable();
        CancelButtonClickObservable = cancelButton.OnClickAsObservable();
        TurnButtonClickObservable = turnButton.OnClickAsObservable();
      }

      public void SetEnableToggle()
      {
        // Inverts the current state, so two calls restore it.
        canvas.enabled = !canvas.enabled;
      }

      public void SetEnable(bool enable)
      {
        canvas.enabled = enable;
      }

      /// <summary>
      /// Moves only the panel within the canvas, in world space.
      /// </summary>
      public void AttachPosition(Vector3 targetPosition)
      {
        uIpanel.transform.position = targetPosition;
      }

      public bool IsSelectedItem()
      {
        // Unity's overloaded comparison also treats a destroyed controller as null.
        return touchedMoveableItemController != null;
      }
    }
}
