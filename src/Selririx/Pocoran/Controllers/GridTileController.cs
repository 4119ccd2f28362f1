/*
 * Builds a width-by-depth footprint of isometric tile sprites under an item and keeps a parallel
 * list of the grid cells that footprint covers. Initialize must run first, because it fills
 * TilePositions, the sprite list and SettingParameter, which most other members read.
 * TilePositions[0] is the anchor: moves, mirroring, altitude and the mobile vector are all
 * measured from it. The GridManager singleton is told to close or open each listed cell. Colour,
 * transparency and scale calls change only the sprites, never the positions.
 */
using System.Collections.Generic;
using UnityEngine;
using UniLinq;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controllers {
    public class GridTileController : CustomMonoBehaviour
    {
      public GridTileData gridTileData;
      public List<GameObject> gridTileObjects = new List<GameObject>();
      public List<IsometricPosition> TilePositions;
      private List<SpriteRenderer> tileImages;

      /// <summary>
      /// Min is the first entry and Max the last, so both throw until Initialize has run, and also
      /// if width or depth was 0 and the list is empty.
      /// </summary>
      public IsometricPosition Min
      {
        get
        {
          return this.TilePositions[0];
        }
      }

      public IsometricPosition Max
      {
        get
        {
          return this.TilePositions[this.TilePositions.Count - 1];
        }
      }

      public TileSettingParameter SettingParameter { get; private set; }

      public void Initialize(TileSettingParameter settingParameter)
      {
        this.gridTileObjects.Clear();
        this.TilePositions = new List<IsometricPosition>();
        this.tileImages = new List<SpriteRenderer>();
        this.SettingParameter = settingParameter;
        // x is the outer loop and y the inner one, so a cell's list index is x*depth+y. For width
        // 2 and depth 3, index 4 is (1,1), Min starts at (0,0) and Max at (1,2).
        for (int x = 0; x < this.SettingParameter.width; ++x)
        {
          for (int y = 0; y < this.SettingParameter.depth; ++y)
          {
            GameObject gameObject = new GameObject("GridTile" + x + ":" + y);
            gameObject.transform.parent = this.transform;
            // Each step in x moves half a tile right and up, and each step in y moves half a tile
            // left and up. For example, x=1,y=0 gives (W/2, D/2) and x=0,y=1 gives (-W/2, D/2).
            gameObject.transform.localPosition = new Vector3(x * IsometricUtil.Width / 2f - y * IsometricUtil.Width / 2f, x * IsometricUtil.Depth / 2f + y * IsometricUtil.Depth / 2f);
            SpriteRenderer renderer = gameObject.AddComponent<SpriteRenderer>();
            renderer.sprite = this.gridTileData.tileImage;
            renderer.sortingLayerName = GlobalSettings.GridTileSortingLayer;
            this.tileImages.Add(renderer);
            IsometricPosition isometricPosition = new IsometricPosition(x, y, 0);
            this.TilePositions.Add(isometricPosition);
            this.gridTileObjects.Add(gameObject);
          }
        }
      }

      /// <summary>
      /// The vector starts at the current anchor, so callers add it to the transform before calling
      /// UpdatePosition, while the anchor still holds the old cell.
      /// </summary>
      public Vector3 GetMobileVector(IsometricPosition targetPoint)
      {
        return IsometricUtil.GetMobileVector(this.TilePositions[0], targetPoint);
      }

      /// <summary>
      /// Shifts every cell by the anchor's x/y offset to the destination, which keeps the
      /// footprint's shape, but overwrites each z with destination.z. With anchor (2,3) and
      /// destination (5,1,2), cell (3,4,0) becomes (6,2,2). No GameObject moves here.
      /// </summary>
      public void UpdatePosition(IsometricPosition destination)
      {
        int distanceX = destination.x - this.TilePositions[0].x;
        int distanceY = destination.y - this.TilePositions[0].y;
        Enumerable.Range(0, this.TilePositions.Count).ToList<int>().ForEach(index => this.TilePositions[index] = new IsometricPosition(this.TilePositions[index].x + distanceX, this.TilePositions[index].y + distanceY, destination.z));
      }

      public void SetGridStates(int height, bool canPutOn, bool canStandOn)
      {
        // Each covered cell is closed at the given height. ClearGridStates reopens the same cells,
        // so it must be called before TilePositions changes.
        this.TilePositions.ForEach(tilePosition => GridManager.Instance.SetClose(tilePosition, height, canPutOn, canStandOn));
      }

      public void ClearGridStates(int height)
      {
        this.TilePositions.ForEach(tilePosition => GridManager.Instance.SetOpen(tilePosition, height));
      }

      /// <summary>
      /// Mirrors the footprint across the diagonal through the anchor by swapping each cell's x and
      /// y offsets. Index 0 is handled first and maps to itself, so later cells still read the same
      /// anchor. With anchor (2,2), cell (3,2) becomes (2,3). Negating origin.x mirrors the sprite
      /// offset to match a 180° turn.
      /// </summary>
      public void ReversePosition()
      {
        Enumerable.Range(0, this.TilePositions.Count).ToList<int>().ForEach(index => this.TilePositions[index] = new IsometricPosition(this.TilePositions[index].y + this.TilePositions[0].x - this.TilePositions[0].y, this.TilePositions[index].x - this.TilePositions[0].x + this.TilePositions[0].y, this.TilePositions[index].z));
        this.SettingParameter.origin.x *= -1f;
      }

      /// <summary>
      /// Keeps each sprite's own alpha.
      /// </summary>
      public void SetColor(float r, float g, float b)
      {
        this.tileImages.ForEach(tileImage => tileImage.color = new Color(r, g, b, tileImage.color.a));
      }

      /// <summary>
      /// Replaces alpha too, so SetColor(Color.white) after SetTransparency(0) makes the tiles
      /// fully opaque again.
      /// </summary>
      public void SetColor(Color color)
      {
        this.tileImages.ForEach(tileImage => tileImage.color = color);
      }

      /// <summary>
      /// Keeps each sprite's rgb and replaces only alpha.
      /// </summary>
      public void SetTransparency(float alpha)
      {
        this.tileImages.ForEach(tileImage => tileImage.color = new Color(tileImage.color.r, tileImage.color.g, tileImage.color.b, alpha));
      }

      /// <summary>
      /// Scales each tile's own transform, not this controller's.
      /// </summary>
      public void SetScale(Vector3 scale)
      {
        this.tileImages.ForEach(tileImage => tileImage.transform.localScale = scale);
      }

      public IsometricPosition WorldToIsometricPoint(Vector2 worldPoint, int z = 0)
      {
        return IsometricUtil.WorldToIsometricPoint(worldPoint, z);
      }

      public Vector3 IsometricToWorldPoint(IsometricPosition isometricPoint)
      {
        return IsometricUtil.IsometricToWorldPoint(isometricPoint);
      }

      /// <summary>
      /// Converts the world-space origin back to a cell at the anchor's altitude.
      /// </summary>
      public IsometricPosition GetJustificationPosition()
      {
        return IsometricUtil.WorldToIsometricPoint((Vector2) this.GetOrigin(), this.TilePositions[0].z);
      }

      /// <summary>
      /// Only x and y are compared, so a cell matches at any altitude.
      /// </summary>
      public bool IsPosition(IsometricPosition targetPosition)
      {
        using (List<IsometricPosition>.Enumerator enumerator = this.TilePositions.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            IsometricPosition current = enumerator.Current;
            if (current.x == targetPosition.x && current.y == targetPosition.y)
              return true;
          }
        }

        return false;
      }

      public int GetAltitude()
      {
        return this.TilePositions[0].z;
      }

      public Vector3 GetOrigin()
      {
        return this.transform.position + (Vector3) this.SettingParameter.origin;
      }

      public IsometricPosition GetTileOrigin()
      {
        return this.TilePositions[0];
      }

      /// <summary>
      /// Takes the midpoint of the Min and Max world points and drops it by their vertical spread.
      /// A single-tile footprint has Min equal to Max, so the spread falls back to 2*Depth.
      /// </summary>
      public Vector3 GetGUIPosition()
      {
        Vector3 vector3_1 = IsometricUtil.IsometricToWorldPoint(this.Min);
        Vector3 vector3_2 = IsometricUtil.IsometricToWorldPoint(this.Max);
        Vector3 vector3_3 = (vector3_1 + vector3_2) / 2f;
        Vector3 vector3_4 = vector3_2 - vector3_1;
        if (vector3_4 == Vector3.zero)
          vector3_4 = Vector3.up * IsometricUtil.Depth * 2f;
        return vector3_3 + Vector3.down * vector3_4.y;
      }

      /// <summary>
      /// The point is converted at the anchor altitude plus height. The raised cell is returned
      /// only if its x/y lies in the footprint, otherwise null is returned.
      /// </summary>
      public IsometricPosition? GetOnGridPosition(Vector2 targetPosition, int height)
      {
        Vector2 vector = targetPosition;
        IsometricPosition worldPoint = IsometricUtil.WorldToIsometricPoint(vector, this.TilePositions[0].z + height);
        using (List<IsometricPosition>.Enumerator enumerator = this.TilePositions.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            IsometricPosition current = enumerator.Current;
            if (current.x == worldPoint.x && current.y == worldPoint.y)
              return new IsometricPosition?(worldPoint);
          }
        }

        return new IsometricPosition?();
      }
    }

    [System.Serializable]
    public class TileSettingParameter
    {
        /// <summary>
        /// origin is the world offset from the item's transform to its grid anchor, and
        /// ReversePosition negates its x.
        /// </summary>
        public int width;
        public int depth;
        public Vector2 origin;

        public TileSettingParameter(Vector2 origin, int width, int depth)
        {
            this.origin = origin;
            this.width = width;
            this.depth = depth;
        }
    }
}
