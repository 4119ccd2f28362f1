/*
 * Places a multi-tile obstacle on the isometric grid. Initialize takes the pivot and sprite from
 * territoryItemData and builds width × depth tile offsets starting at (0,0,0). For a rotation of
 * 180 it mirrors the sprite and the offsets, then calls SetPosition. SetPosition moves the sprite,
 * shifts every tile by the same amount so the first tile lands on the target, and closes each tile
 * in GridManager. ClearPosition reopens the same tiles. SetPosition does not release the old
 * tiles, so ClearPosition has to come first when moving.
 */
using System.Collections.Generic;
using UniLinq;
using UniRx;
using UnityEngine;
using Selririx.Framework;

namespace Selririx.Pocoran.Controllers.Quest
{
    public class QuestObstacleController : CustomMonoBehaviour
    {
        public Data.TerritoryItemData territoryItemData;
        public SpriteRenderer spriteRenderer;
        public Vector2 pivot;

        public List<Models.IsometricPosition> TilePositions { get; private set; }
        

        public void Initialize(Models.TerritoryItemModel territoryItemModel)
        {
            // ピボット
            this.pivot = this.territoryItemData.gridOrigin;

            // スプライトレンダラー
            this.spriteRenderer = GetOrAddComponent<SpriteRenderer>(this.gameObject);
            this.spriteRenderer.sprite = this.territoryItemData.image;
            this.spriteRenderer.sortingOrder = territoryItemModel.sorttingOrder;

            // マスのポジション
            this.TilePositions = new List<Models.IsometricPosition>();
            // With x as the outer loop, width 2 and depth 3 give (0,0), (0,1), (0,2), (1,0),
            // (1,1), (1,2). TilePositions[0] is therefore (0,0,0).
            foreach (var x in Enumerable.Range(0, this.territoryItemData.width)) {
                foreach (var y in Enumerable.Range(0, this.territoryItemData.depth)) {
                    this.TilePositions.Add(new Models.IsometricPosition(x, y, 0));
                }
            }

            // 回転
            if (territoryItemModel.rotation == 180) {
                // A 180-degree turn around y mirrors the sprite horizontally. ReversePosition
                // mirrors the footprint and pivot to match.
                this.transform.Rotate(new Vector3(0, 180f, 0));
                this.ReversePosition();
            }

            this.SetPosition(territoryItemModel.position);
        }

        public void SetPosition(Models.IsometricPosition targetPosition)
        {
            // Subtracting the pivot puts the sprite's grid origin on the target tile's world
            // point.
            this.transform.position = Utils.IsometricUtil.IsometricToWorldPoint(targetPosition) - (Vector3)this.pivot;

            // This offset moves the first tile onto the target. For example, first tile (0,0) and
            // target (5,7) shift every tile by (+5,+7) and give them the target's z.
            var distanceX = targetPosition.x - this.TilePositions[0].x;
            var distanceY = targetPosition.y - this.TilePositions[0].y;

            Enumerable.Range(0, this.TilePositions.Count).ToList().ForEach(index => {
                this.TilePositions[index] = new Models.IsometricPosition(this.TilePositions[index].x + distanceX, this.TilePositions[index].y + distanceY, targetPosition.z);
                Managers.GridManager.Instance.SetClose(this.TilePositions[index], 
                    this.territoryItemData.height, this.territoryItemData.canPutOn, this.territoryItemData.canStandOn);
            });
        }

        public void ClearPosition()
        {
            Enumerable.Range(0, this.TilePositions.Count).ToList().ForEach(index => Managers.GridManager.Instance.SetOpen(this.TilePositions[index], this.territoryItemData.height));
        }

        public void ReversePosition()
        {
            // 座標の反転
            Enumerable.Range(0, this.TilePositions.Count).ToList().ForEach(index => {
                // Swaps each tile's x and y offsets relative to the first tile (a,b), so (x,y)
                // becomes (a + y − b, b + x − a). For the first tile this gives (a,b) again, which
                // keeps the anchor stable for later iterations. For example, with anchor (0,0),
                // the tile (1,2) becomes (2,1).
                this.TilePositions[index] = new Models.IsometricPosition(
                    this.TilePositions[index].y + this.TilePositions[0].x - this.TilePositions[0].y,
                    this.TilePositions[index].x - this.TilePositions[0].x + this.TilePositions[0].y,
                    this.TilePositions[index].z);
            });

            // ピボット
            this.pivot = new Vector2(-this.pivot.x, this.pivot.y);
        }
    }
}
