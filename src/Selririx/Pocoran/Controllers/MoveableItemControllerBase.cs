/*
 * A placed item that can be long-pressed into editing, dragged across the isometric grid and set
 * down. Initialize builds the GridTileController footprint, snaps and optionally turns the item,
 * closes its cells in GridManager and builds shared pointer streams. While IsEditing is true,
 * drags onto a new anchor cell call MoveAlongGrid, which climbs z until the footprint fits, and
 * every frame pulses the sprite's brightness. PlaceOn only ends editing while isPlaceable is true,
 * and OnReplacedMode opens or recloses the item's cells and toggles camera movement.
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
    public class MoveableItemControllerBase : CustomMonoBehaviour
    {
      public UnityEngine.Renderer renderer;
      public GridTileController gridTileController;
      public TerritoryItemData territoryItemData;
      public ReactiveProperty<int> SortingOrder { get; private set; }
      /// <summary>
      /// Starts at 0.5 and swings between about 0.4 and 0.95 while editing.
      /// </summary>
      protected float brightnessValue = 5f / 10f;
      protected bool isLowerBrightness;
      /// <summary>
      /// The only gate PlaceOn checks. MoveAlongGrid and the first long press set it.
      /// </summary>
      protected bool isPlaceable;

      public IObservable<MoveableItemControllerBase> ClickObservable { get; set; }

      public IObservable<MoveableItemControllerBase> LongPressObservable { get; set; }

      public IObservable<IsometricPosition?> ClickOnGridObservable { get; private set; }

      public ReactiveProperty<bool> IsEditing { get; set; }

      public IObservable<IsometricPosition> DragObservable { get; private set; }

      /// <summary>
      /// 0 or 180, toggled by Rotate, and starts at 0.
      /// </summary>
      public int Rotation { get; set; }

      public void Initialize(TerritoryItemModel territoryItemModel)
      {
        SortingOrder = new ReactiveProperty<int>(territoryItemModel.sorttingOrder);
        var _eventTrigger = base.gameObject.AddComponent<ObservableEventTrigger>();
        var _pointerDownTrigger = base.gameObject.AddComponent<ObservablePointerDownTrigger>();
        // The footprint must exist before SetPosition, which reads SettingParameter and moves
        // TilePositions.
        gridTileController.Initialize(new TileSettingParameter(territoryItemData.gridOrigin, territoryItemData.width, territoryItemData.depth));
        // The exact type is compared, so only a plain SpriteRenderer gets the item image.
        if (renderer.GetType() == typeof (SpriteRenderer))
        {
          SpriteRenderer spriteRenderer = renderer as SpriteRenderer;
          spriteRenderer.sprite = territoryItemData.image;
        }
        else if (renderer.GetType() == typeof (MeshRenderer))
        {
          MeshRenderer meshRenderer = renderer as MeshRenderer;
        }

        base.GetOrAddComponent<PolygonCollider2D>(base.gameObject);
        // Position and turn are applied before SetGridStates, so the cells closed are the final
        // ones.
        SetPosition(territoryItemModel.GetIsometricPosition());
        if (territoryItemModel.rotation == 180)
          Rotate();

        gridTileController.SetGridStates(territoryItemData.height, territoryItemData.canPutOn, territoryItemData.canStandOn);
        IsEditing = new ReactiveProperty<bool>(false);
        // Publish().RefCount() shares one upstream subscription among all subscribers.
        ClickObservable = _pointerDownTrigger.OnPointerDownAsObservable().Select(_ => this).Publish().RefCount();
        LongPressObservable = _pointerDownTrigger.OnLongPointerDownAsObservable().Select(_ => this).Publish().RefCount();
        // Each drag event maps the current mouse position, through the main camera, to a cell at z
        // 0.
        DragObservable = _eventTrigger.OnDragAsObservable()
          .Where(_ => IsEditing.Value)
          .Select(_ => gridTileController.WorldToIsometricPoint((Vector2) Camera.main.ScreenToWorldPoint(Input.mousePosition), 0))
          .Publish().RefCount();

        // Only the press that starts editing marks the item placeable, since it begins on its
        // current valid spot.
        LongPressObservable.Subscribe(x =>
        {
          if (!IsEditing.Value)
            isPlaceable = true;
          IsEditing.Value = true;
        });
        // Drags that stay on the anchor's x/y are dropped, so MoveAlongGrid runs only when the
        // cell changes.
        DragObservable
          .Where(i => i.x != gridTileController.Min.x || i.y != gridTileController.Min.y)
          .Subscribe(i => MoveAlongGrid(i));

        SortingOrder.Subscribe(s => renderer.sortingOrder = s);
        Debug.Log("hogehoge ");
        this.UpdateAsObservable().Subscribe(_ => Debug.Log("fugafuga"));
        // The lambda's parameter is the frame's Unit value, not the isPlaceable field.
        this.UpdateAsObservable()
          .Where(_ => IsEditing.Value == true)
          .Subscribe(isPlaceable =>
          {
            Debug.Log("TRUE " + base.gameObject.GetComponentInParent<InteriorController>().GetItemInfo<GridItem>().itemId);
            // The direction flips above 0.95 and below 0.4, and the value changes by deltaTime per
            // frame, so one swing of about 0.55 takes about half a second.
            if (brightnessValue > 0.95f)
            {
              isLowerBrightness = true;
            }

            if (brightnessValue < 0.4f)
            {
              isLowerBrightness = false;
            }

            if (isLowerBrightness)
            {
              brightnessValue -= Time.deltaTime;
            }
            else
            {
              brightnessValue += Time.deltaTime;
            }
            Debug.Log("BRIGHTNESS");
            SetBrightness(brightnessValue);

          });
      }

      /// <summary>
      /// Starting from the dragged cell, each pass moves the transform and footprint to the
      /// candidate, asks GridManager whether the footprint fits, and raises z if it does not. With
      /// a field height of 10 and an item height of 2, at most 8 passes are made, for z 0 to 7.
      /// </summary>
      public void MoveAlongGrid(IsometricPosition targetPosition)
      {
        gridTileController.SetTransparency(0.0f);
        IsometricPosition targetPoint = new IsometricPosition(targetPosition.x, targetPosition.y, targetPosition.z);
        int num;
        for (num = 0; num < GridManager.Instance.FieldRange.height - territoryItemData.height; ++num)
        {
          transform.position += gridTileController.GetMobileVector(targetPoint);
          gridTileController.UpdatePosition(targetPoint);
          if (GridManager.Instance.IsPutable(gridTileController.TilePositions, 0, false))
            break;
          ++targetPoint.z;
        }

        // If the final cell cannot be built on, the item returns to the dragged cell at its
        // original z. It turns red and unplaceable only if it had to climb. For example, a drag at
        // z 0 with a fit found at z 2 on a closed cell goes back to z 0 and shows red.
        GridState state = GridManager.Instance.GetState(targetPoint);
        if (state.canPutOn)
        {
          isPlaceable = true;
          gridTileController.SetColor(Color.white);
        }
        else
        {
          transform.position += gridTileController.GetMobileVector(targetPosition);
          gridTileController.UpdatePosition(targetPosition);
          if (targetPoint.z > targetPosition.z)
          {
            isPlaceable = false;
            gridTileController.SetColor(Color.red);
          }
          else
          {
            isPlaceable = true;
            gridTileController.SetColor(Color.white);
          }
        }

        UpdateGUIPosition();
      }

      /// <summary>
      /// Reading renderer.material gives this renderer its own material instance, so the tint does
      /// not spread to others sharing it.
      /// </summary>
      public void SetBrightness(float value)
      {
        renderer.material.color = new Color(value, value, value);
      }

      public void SetColor(Color setColor)
      {
        renderer.material.color = setColor;
      }

      /// <summary>
      /// ReversePosition must run before SetPosition, because it negates origin.x, which
      /// SetPosition subtracts to re-snap the turned sprite.
      /// </summary>
      public void Rotate()
      {
        transform.Rotate(new Vector3(0.0f, 180f, 0.0f));
        gridTileController.ReversePosition();
        SetPosition(gridTileController.GetTileOrigin());
        Rotation = Rotation != 180 ? 180 : 0;
      }

      public bool IsPosition(IsometricPosition targetPosition)
      {
        return gridTileController.IsPosition(targetPosition);
      }

      public void SetPosition(IsometricPosition targetPosition)
      {
        // Subtracting the origin puts the grid anchor, not the transform pivot, on the cell.
        transform.position = gridTileController.IsometricToWorldPoint(targetPosition) - (Vector3) gridTileController.SettingParameter.origin;
        gridTileController.UpdatePosition(targetPosition);
      }

      public Vector3 GetGUIPosition()
      {
        return gridTileController.GetGUIPosition();
      }

      /// <summary>
      /// A false return leaves editing on.
      /// </summary>
      public bool PlaceOn()
      {
        if (!isPlaceable)
          return false;

        IsEditing.Value = false;
        return true;
      }

      /// <summary>
      /// Entering editing shows the tiles, stops camera moves and opens the item's own cells so it
      /// doesn't block its own drag. Leaving recloses the cells at the new spot and hides the
      /// tiles.
      /// </summary>
      public void OnReplacedMode(bool isEditing)
      {
        if (isEditing)
        {
          SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
          gridTileController.SetTransparency(1f);
          gridTileController.ClearGridStates(territoryItemData.height);
          UpdateGUIPosition();
        }
        else
        {
          SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = false;
          gridTileController.SetGridStates(territoryItemData.height, territoryItemData.canPutOn, territoryItemData.canStandOn);
          gridTileController.SetTransparency(0.0f);
          SetColor(Color.white);
        }
      }

      public void UpdateGUIPosition()
      {
      }

      public void PlaceOff()
      {
      }

      public void ActionCancel()
      {
      }
    }
}
