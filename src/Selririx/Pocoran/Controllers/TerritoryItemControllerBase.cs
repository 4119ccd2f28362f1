/*
 * Abstract base for a grid-placed item that sets itself up and exposes shared click and long-press
 * streams. Initialize keeps the model, builds the GridTileController footprint, snaps to the
 * model's cell, applies a stored 180° turn and closes its cells in GridManager. Turn flips the
 * item and writes the new rotation back to the model. The virtual members let subclasses change
 * drawing and positioning.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Data;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;

namespace Selririx.Pocoran.Controllers {
    public abstract class TerritoryItemControllerBase : CustomMonoBehaviour
    {
      public GridTileController gridTileController;
      public TerritoryItemData territoryItemData;
      public TerritoryItemModel territoryItemModel;
      protected ObservableEventTrigger eventTrigger;
      protected ObservableCustomPointerTrigger pointerDownTrigger;

      public ReactiveProperty<int> SortingOrder { get; private set; }

      public IObservable<TerritoryItemControllerBase> ClickObservable { get; set; }

      public IObservable<TerritoryItemControllerBase> LongPressObservable { get; set; }

      public IObservable<IsometricPosition?> ClickOnGridObservable { get; private set; }

      public virtual void Initialize(TerritoryItemModel territoryItemModel)
      {
        // The model is kept so that Turn can write the rotation back to it.
        this.territoryItemModel = territoryItemModel;
        SortingOrder = new ReactiveProperty<int>(territoryItemModel.sorttingOrder);
        eventTrigger = base.gameObject.AddComponent<ObservableEventTrigger>();
        pointerDownTrigger = base.gameObject.AddComponent<ObservableCustomPointerTrigger>();
        gridTileController.Initialize(new TileSettingParameter(territoryItemData.gridOrigin, territoryItemData.width, territoryItemData.depth));
        SetPosition(territoryItemModel.GetIsometricPosition());
        // The turn is done inline rather than through Turn, so the model's stored 180 is not
        // toggled back to 0.
        if (territoryItemModel.rotation == 180)
        {
          transform.Rotate(new Vector3(0.0f, 180f, 0.0f));
          gridTileController.ReversePosition();
          SetPosition(gridTileController.GetTileOrigin());
        }

        // Cells are closed only after the final position and turn are set.
        gridTileController.SetGridStates(territoryItemData.height, territoryItemData.canPutOn, territoryItemData.canStandOn);
        ClickObservable = pointerDownTrigger.OnPointerDownAsObservable().Select(_ => this).Publish().RefCount();
        LongPressObservable = pointerDownTrigger.OnLongPointerDownAsObservable().Select(_ => this).Publish().RefCount();
      }

      public virtual void SetBrightness(float value)
      {
        renderer.material.color = new Color(value, value, value);
      }

      public virtual void SetColor(Color setColor)
      {
        renderer.material.color = setColor;
      }

      /// <summary>
      /// Toggles between 0 and 180, and any other stored value becomes 180.
      /// </summary>
      public virtual void Turn()
      {
        transform.Rotate(new Vector3(0.0f, 180f, 0.0f));
        gridTileController.ReversePosition();
        SetPosition(gridTileController.GetTileOrigin());
        territoryItemModel.rotation = territoryItemModel.rotation != 180 ? 180 : 0;
      }

      public virtual bool IsPosition(IsometricPosition targetPosition)
      {
        return gridTileController.IsPosition(targetPosition);
      }

      public virtual void SetPosition(IsometricPosition targetPosition)
      {
        // The origin offset puts the grid anchor on the target cell before the footprint follows.
        transform.position = gridTileController.IsometricToWorldPoint(targetPosition) - (Vector3) gridTileController.SettingParameter.origin;
        gridTileController.UpdatePosition(targetPosition);
      }
    }
}
