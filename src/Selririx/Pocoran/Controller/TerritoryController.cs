/*
 * Tracks the grid cells a placed object occupies on an isometric map and keeps the object's
 * transform in step with them. Initialize fills the cell list from a TerritoryModel. SetPosition
 * and Adjust place the transform from a cell, with Origin as the world offset from Min's point to
 * the transform, and UpdateTerritory shifts every cell so Min lands on a target. Reverse mirrors
 * the sprite and the footprint and toggles IsRotated, which swaps Width and Depth.
 * GetCurrentPosition reads the cell back from the transform, and SetGridStates and ClearGridStates
 * report the cells to GridManager.
 */
using UnityEngine;
using System.Collections.Generic;
using UniRx;
using UniLinq;
using Selririx.Framework;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Controller
{
    public class TerritoryController : CustomMonoBehaviour
    {
        /// <summary>
        /// Min and Max depend on the list order: Min is element 0 and Max is the last element, so
        /// both throw on an empty list.
        /// </summary>
        [SerializeField] private List<IsometricPosition> territoryPositions;

        [SerializeField] private Vector2 origin;

        /// <summary>
        /// When true, Width and Depth report the model's depth and width swapped; Height is never
        /// swapped.
        /// </summary>
        [SerializeField] private bool isRotated;

        public bool debugMode = false;

        [SerializeField] private TerritoryModel data;

        public List<IsometricPosition> TerritoryPositions
        {
            get { return territoryPositions; }
            set { territoryPositions = value; }
        }

        public Vector2 Origin
        {
            get { return origin; }
            set { origin = value; }
        }

        public int Height
        {
            get { return data.height; }
        }

        public int Width
        {
            get { return this.IsRotated ? data.depth : data.width; }
        }

        public int Depth
        {
            get { return this.IsRotated ? data.width : data.depth; }
        }

        public bool IsRotated
        {
            get { return isRotated; }
            set { isRotated = value; }
        }

        public IsometricPosition Max
        {
            // After Initialize this is the far corner (width-1, depth-1, 0), and ReverseTerritory
            // keeps it the far corner because it maps every offset from element 0 the same way.
            get { return TerritoryPositions[TerritoryPositions.Count - 1]; }
        }

        public IsometricPosition Min
        {
            // ミニマム座標は左下
            get { return TerritoryPositions[0]; }
        }

        public void Initialize(TerritoryModel data)
        {
            this.data = data;
            Initialize();
        }

        public void Initialize()
        {
            Origin = data.origin;
            TerritoryPositions = new List<IsometricPosition>();
            // Width is the outer loop and depth the inner, so a 2x3 model yields (0,0), (0,1),
            // (0,2), (1,0), (1,1), (1,2), all at z 0, giving Min (0,0,0) and Max (1,2,0).
            foreach (var w in Enumerable.Range(0, data.width))
            {
                foreach (var d in Enumerable.Range(0, data.depth))
                {
                    TerritoryPositions.Add(new IsometricPosition(w, d, 0));
                }
            }
        }

        public virtual IsometricPosition SetPosition(IsometricPosition targetPosition, bool clear = false)
        {
            // Puts the transform at Min's world point minus Origin; GetCurrentPosition undoes this
            // by adding Origin back.
            transform.position = IsometricUtil.IsometricToWorldPoint(targetPosition)
                                 - (Vector3)Origin;

            return SetTerritoryPosition(targetPosition, clear);
        }

        public virtual IsometricPosition SetTerritoryPosition(IsometricPosition targetPosition, bool clear = false)
        {
            // Returns the offset from the current Min to the target without changing the cell
            // list; UpdateTerritory applies such an offset.
            return targetPosition - Min;
        }

        public virtual IsometricPosition UpdateTerritory(IsometricPosition targetPosition)
        {
            var diff = targetPosition - Min;
            // Adding the same difference to every cell moves the footprint as a whole, so that Min
            // becomes targetPosition.
            foreach (var x in Enumerable.Range(0, TerritoryPositions.Count))
            {
                TerritoryPositions[x] = TerritoryPositions[x] + diff;
            }
            return diff;
        }

        public virtual IsometricPosition UpdateTerritory()
        {
            // Uses the cell recovered from the transform, so calling this after SetPosition brings
            // the cell list to where the object was drawn.
            return UpdateTerritory(GetCurrentPosition());
        }

        /// <summary>
        /// The scale is chosen from IsRotated before ReverseTerritory toggles it: an unrotated
        /// object gets x scale -1, and a rotated one returns to Vector3.one.
        /// </summary>
        public void Reverse()
        {
            // 建物の向きを切り替える
            transform.localScale = !IsRotated ? new Vector3(-1.0f, 1.0f, 1.0f) : Vector3.one;

            // Cells are opened while the list still holds the old footprint; the new cells are not
            // closed here.
            ClearGridStates();
            ReverseTerritory();
            // ReverseTerritory negated Origin.x, so the transform is placed again from the
            // unchanged Min.
            SetPosition(Min);
        }

        public void ReverseTerritory()
        {
            // 建物の占有エリア、原点を入れ替える
            foreach (var x in Enumerable.Range(0, TerritoryPositions.Count))
            {
                // Element 0 maps onto itself, since x0 + y0 - y0 = x0 and x0 - x0 + y0 = y0, so
                // later iterations still read the same anchor. For example, with anchor (2,3,0)
                // the cell (3,5,0) becomes (5+2-3, 3-2+3) = (4,4,0), and its offset (1,2) turns
                // into (2,1).
                TerritoryPositions[x] = new IsometricPosition
                (
                    TerritoryPositions[x].y + TerritoryPositions[0].x - TerritoryPositions[0].y, 
                    TerritoryPositions[x].x - TerritoryPositions[0].x + TerritoryPositions[0].y,
                    TerritoryPositions[x].z
                );
            }
            Origin = new Vector2(-Origin.x, Origin.y);
            IsRotated = !IsRotated;
        }

        public void Adjust()
        {
            transform.position = IsometricUtil.IsometricToWorldPoint(Min)
                                 - (Vector3)Origin;
        }

        public void SetGridStates()
        {
            // Each occupied cell is passed to GridManager together with Height.
            TerritoryPositions.ForEach(tilePosition => GridManager.Instance.SetClose(tilePosition, Height));
        }

        public void ClearGridStates()
        {
            TerritoryPositions.ForEach(tilePosition => GridManager.Instance.SetOpen(tilePosition, Height));
        }

        public Vector3 GetMobileVector(IsometricPosition targetPosition)
        {
            // Gives the transform position that SetPosition would use for targetPosition, without
            // moving anything.
            return IsometricUtil.IsometricToWorldPoint(targetPosition) - (Vector3)Origin;
        }

        public Vector3 GetCenter()
        {
            var s = IsometricUtil.IsometricToWorldPoint(Min);
            var e = IsometricUtil.IsometricToWorldPoint(Max);
            // Midpoint in x and y of Min's and Max's world points; z comes from Min.
            return new Vector3((s.x + e.x) / 2.0f, (s.y + e.y) / 2.0f, s.z);
        }

        public IsometricPosition GetCurrentPosition()
        {
            // Adding Origin back turns the transform position into Min's world point, which is
            // converted to a cell and then checked by FindPosition.
            var p = (Vector2)transform.position + Origin;
            var targetPosition = IsometricUtil.WorldToIsometricPoint(p);
            return FindPosition(targetPosition);
        }

        public IsometricPosition FindPosition(IsometricPosition targetPosition)
        {
            var p = (Vector2)transform.position + Origin;
            var q = IsometricUtil.IsometricToWorldPoint(targetPosition);
            // World points are compared exactly as floats, and only a mismatch starts the search.
            if(q.x != p.x || q.y != p.y)
            {
                // 足元で判定した場合に、zの値が1だけずれて認識される場合があるため調整
                targetPosition.x -= 1;
                targetPosition.y -= 1;
                targetPosition.z = 0;
                // The retry lowers x and y by one and walks z up from 0, one step per entry in
                // GridManager's state array there. It returns the first cell whose world point
                // equals p.
                var states = GridManager.Instance.GetStateArraySafe(targetPosition);
                if (states != null) {
                    foreach (GridState i in states) {
                        q = IsometricUtil.IsometricToWorldPoint(targetPosition);
                        if (q.x == p.x && q.y == p.y)
                        {
                            return targetPosition;
                        }
                        ++targetPosition.z;
                    }
                }
                // With no state array, falls back to the plain conversion of p. Otherwise it
                // recurses, which lowers x and y by one again and restarts z at 0.
                return states != null ? FindPosition(targetPosition) : IsometricUtil.WorldToIsometricPoint(p);
            }
            return targetPosition;
        }

        public int GetSortingOrder()
        {
            var p = IsometricUtil.IsometricToWorldPoint(Min);
            // Objects lower on screen get a higher order: a world y of -2.5 gives 250, and 1.234
            // gives -123 because the cast truncates toward zero.
            return (int)(-p.y * 100.0f);
        }

        public void DrawTerritoryForDebug()
        {
            // Moving back half a unit along both axes puts the lines on cell edges rather than
            // centres; width+1 and depth+1 lines bound the footprint.
            var offset = IsometricUtil.IsometricToWorldPoint(Min) - IsometricUtil.UnitVecX * 0.5f - IsometricUtil.UnitVecY * 0.5f;
            // Uses the model's raw width and depth, so this outline ignores IsRotated.
            for (var w = 0; w <= data.width; ++w)
            {
                Debug.DrawRay(offset + new Vector3(IsometricUtil.UnitVecX.x, IsometricUtil.UnitVecX.y, 0.0f) * w, IsometricUtil.UnitVecY * data.depth, Color.cyan);
            }
            for (var d = 0; d <= data.depth; ++d)
            {
                Debug.DrawRay(offset + new Vector3(-IsometricUtil.UnitVecX.x, IsometricUtil.UnitVecX.y, 0.0f) * d, IsometricUtil.UnitVecX * data.width, Color.cyan);
            }
        }

        public void DrawTerritoryDataForDebug()
        {
            var offset = IsometricUtil.IsometricToWorldPoint(Min) - IsometricUtil.UnitVecX * 0.5f - IsometricUtil.UnitVecY * 0.5f;
            // Width and Depth follow IsRotated, so this outline matches the footprint after
            // Reverse.
            for (var w = 0; w <= Width; ++w)
            {
                Debug.DrawRay(offset + new Vector3(IsometricUtil.UnitVecX.x, IsometricUtil.UnitVecX.y, 0.0f) * w, IsometricUtil.UnitVecY * Depth, Color.cyan);
            }
            for (var d = 0; d <= Depth; ++d)
            {
                Debug.DrawRay(offset + new Vector3(-IsometricUtil.UnitVecX.x, IsometricUtil.UnitVecX.y, 0.0f) * d, IsometricUtil.UnitVecX * Width, Color.cyan);
            }
        }
    }
}
