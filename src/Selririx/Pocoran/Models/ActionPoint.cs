/*
 * Serializable record of three positions, an index and a sorting order offset. It offers a copy
 * constructor and a quadrant test of actionPoint relative to joinPoint.
 */
using System;
using UnityEngine;

namespace Selririx.Pocoran.Models {

    [Serializable]
    public class ActionPoint {

        public int index;
        public Vector3 joinPoint;
        public Vector3 actionPoint;
        public Vector3 endPoint;

        public Int32 playerSortingOrderOffset;
        /// <summary>
        /// Values are angles in degrees; the last four names alias the first four, so Top equals
        /// LeftDown and Left equals RightDown.
        /// </summary>
        public enum Direction { LeftDown = 0, LeftUp = 90, RightUp = 180, RightDown = 270, Top = LeftDown, Right = LeftUp, Bottom = RightUp, Left = RightDown }


        public ActionPoint() {
        }

        /// <summary>
        /// Copies all five fields; Vector3 is a struct, so the copy shares no position data.
        /// </summary>
        public ActionPoint(ActionPoint ap)
            : this(ap.index, ap.joinPoint, ap.actionPoint, ap.endPoint, ap.playerSortingOrderOffset) {
        }

        public ActionPoint(int index, Vector3 joinPoint, Vector3 actionPoint, Vector3 endPoint, int sortingOrder) {
            this.index = index;
            this.joinPoint = joinPoint;
            this.actionPoint = actionPoint;
            this.endPoint = endPoint;
            this.playerSortingOrderOffset = sortingOrder;
        }

        public override string ToString() {
            return string.Format("[ActionPoint]" + "index = " + index + ", " + "joinPoint = " + joinPoint +  ", " + "endPoint = " + endPoint + ", " + "actionPoint = " + actionPoint + ", " + "sortingOrder = " + playerSortingOrderOffset);
        }

        /// <summary>目的地の方向を取得する</summary>
        public Direction GetDirection() {
            // Ties go right and up: an equal x counts as right and an equal y as up. With
            // joinPoint (0,0), actionPoint (-1,2) gives LeftUp and (0,0) gives RightUp.
            if (actionPoint.x < joinPoint.x && actionPoint.y < joinPoint.y)
                return Direction.LeftDown;
            else if (actionPoint.x < joinPoint.x && actionPoint.y >= joinPoint.y)
                return Direction.LeftUp;
            else if (actionPoint.x >= joinPoint.x && actionPoint.y >= joinPoint.y)
                return Direction.RightUp;
            return Direction.RightDown;
        }
    }
}
