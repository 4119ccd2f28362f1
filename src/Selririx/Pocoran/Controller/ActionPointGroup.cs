/*
 * Keeps a serialized list of action points and tracks one of them as Current. Each point has join,
 * action and end positions stored in the local space of an optional parent Transform. Current can
 * be chosen as the nearest point by action or join distance, by index, at random, or by favouring
 * unreachable points. Reachability comes from the player controller of the OutingPlayerManager
 * singleton. SetParent should be called first: PointToWorld returns points unchanged until a
 * parent is set, and WorldActionPointToActionPoint needs one.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Selririx.Framework;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller
{
    [System.Serializable]
    public class ActionPointGroup {
        [SerializeField]
        private List<ActionPoint> offsetActionPoints;
        public List<ActionPoint> OffsetActionPoints {
            get { return offsetActionPoints; }
        }

        public ActionPoint this[int idx]{
            get { return offsetActionPoints[idx]; }
        }

        /// <summary>
        /// Null after ResetCurrent, on an empty list, or when a reachability check rejects the
        /// candidate.
        /// </summary>
        public ActionPoint Current { get; set; }

        [SerializeField]
        private bool isSamePoint;
        public bool IsSamePoint {
            get {
                return isSamePoint;
            }
        }

        /// <summary>
        /// アクションポイントを持つオブジェクトの座標系
        /// </summary>
        private Transform transform;

        public int Count {
            get { return offsetActionPoints.Count; }
        }

        public void SetParent(Transform transform) {
            this.transform = transform;
        }

        private float CalcDistance(Vector3 localPosition, Vector3 target) {
            var worldPosition = PointToWorld(localPosition);
            return Vector3.Distance(worldPosition, target);
        }

        public Vector3 PointToWorld(Vector3 point) {
            // With no parent set, stored points are treated as already being world positions.
            return transform == null ? point : transform.TransformPoint(point);
        }

        public ActionPoint ActionPonintToWorldActionPoint(ActionPoint point) {
            return new ActionPoint(point.index, PointToWorld(point.joinPoint), PointToWorld(point.actionPoint), PointToWorld(point.endPoint), point.playerSortingOrderOffset);
        }

        public ActionPoint WorldActionPointToActionPoint(ActionPoint worldActionPoint) {
            // The inverse of ActionPonintToWorldActionPoint; it calls the parent Transform
            // directly, so SetParent must have been called.
            return new ActionPoint(worldActionPoint.index, transform.InverseTransformPoint(worldActionPoint.joinPoint), transform.InverseTransformPoint(worldActionPoint.actionPoint), transform.InverseTransformPoint(worldActionPoint.endPoint), worldActionPoint.playerSortingOrderOffset);
        }

        private ActionPoint FindActionPoint(Vector3 worldPoint) {
            if (offsetActionPoints.IsNullOrEmpty()) {
                return null;
            }

            // Folds the list, keeping the nearer of the running winner p and the next element c by
            // action point distance. A tie keeps p, so with distances 3, 1, 1 the second element
            // wins.
            return offsetActionPoints.Aggregate((p, c) =>
            {
                var pDistance = CalcDistance(p.actionPoint, worldPoint);
                var cDistance = CalcDistance(c.actionPoint, worldPoint);

                return cDistance < pDistance ? c : p;
            });
        }

        private ActionPoint FindActionPointByNearest(Vector3 worldPoint, OutingPlayerController controller)
        {
            if (offsetActionPoints.IsNullOrEmpty())
            {
                return null;
            }

            // An unreachable running winner is replaced by the next element without checking it,
            // so the fold can end on an unreachable point; if every point is unreachable, the last
            // element comes out.
            var result = offsetActionPoints.Aggregate((p, c) =>
            {
                if (controller != null
                    && !controller.IsReachable(PointToWorld(p.joinPoint)))
                {
                    return c;
                }
                if (controller != null
                    && !controller.IsReachable(PointToWorld(c.joinPoint)))
                {
                    return p;
                }

                var pDistance = CalcDistance(p.joinPoint, worldPoint);
                var cDistance = CalcDistance(c.joinPoint, worldPoint);

                return cDistance < pDistance ? c : p;
            });

            // Turns that leftover unreachable result into null.
            if (controller != null
                && !controller.IsReachable(PointToWorld(result.joinPoint)))
            {
                return null;
            }
            return result;
        }

        private ActionPoint FindUnreachableActionPoint(Vector3 worldPoint) {
            if (offsetActionPoints.IsNullOrEmpty()) {
                return null;
            }

            var player = SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController;

            // The reverse of the nearest search: a point whose action point the player can reach
            // is dropped in favour of the other element, so unreachable points win, nearest first.
            // If all points are reachable, the last element is returned.
            var result = offsetActionPoints.Aggregate((p, c) =>
            {
                if (player != null && player.IsReachable(PointToWorld(p.actionPoint)))
                {
                    return c;
                }
                if (player != null && player.IsReachable(PointToWorld(c.actionPoint)))
                {
                    return p;
                }
                var pDistance = CalcDistance(p.actionPoint, worldPoint);
                var cDistance = CalcDistance(c.actionPoint, worldPoint);

                return cDistance < pDistance ? c : p;
            });

            Debug.Log("ActionPoints : " + result.actionPoint.ToString() + " : " + result.joinPoint.ToString() + " : " + result.endPoint.ToString());

            return result;
        }

        public void SetCurrent(Vector3 worldPoint) {
            Current = FindActionPoint(worldPoint);
        }

        public ActionPoint SetCurrentByNearest(Vector3 worldPoint, bool isCheckReachable = true)
        {
            // Passing a null controller turns off every reachability check in the nearest search.
            Current = FindActionPointByNearest(worldPoint, isCheckReachable? SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController : null);
            Debug.Log("SetCurrentByNearest:" + Current);
            return Current;
        }

        public void SetUnreachableCurrent(Vector3 worldPoint) {
            Current = FindUnreachableActionPoint(worldPoint);
        }

        public void SetCurrentByNearest(Vector3 worldPoint, params int[] ignoreIndex)
        {
            // Sorted by join point distance. The nearest point whose index is not in ignoreIndex
            // wins, and if every index is ignored the overall nearest is used. An empty list makes
            // First throw InvalidOperationException.
            var current = offsetActionPoints.OrderBy(x => {
                return CalcDistance(x.joinPoint, worldPoint);
            });
            var result = current.FirstOrDefault(x => !ignoreIndex.Contains(x.index));

            Current = result ?? current.First();
        }

        public void SetCurrentByRandom()
        {
            Current = offsetActionPoints.GetRandom();
        }

        public void ResetCurrent()
        {
            Current = null;
        }

        public void SetCurrent(Vector3 worldPoint, Vector3 movePoint) {
            if (offsetActionPoints.IsNullOrEmpty())
            {
                Current = null;
            }
            else
            {
                Current = offsetActionPoints.Aggregate((p, c) =>
                {
                    // movePoint is added in local space before conversion, so it is rotated and
                    // scaled with the parent. With an unrotated parent scaled by 2, a movePoint of
                    // (1,0,0) shifts the compared position by 2 world units along x.
                    var pDistance = CalcDistance(p.actionPoint + movePoint, worldPoint);
                    var cDistance = CalcDistance(c.actionPoint + movePoint, worldPoint);

                    return cDistance < pDistance ? c : p;
                });
            }
        }

        public ActionPoint SetCurrent(int index, bool isCheckReachable) {
            if (index < 0)
            {
                Current = null;
            }
            else
            {
                // A negative index clears Current; an index at or beyond Count throws from the
                // List indexer.
                Current = offsetActionPoints[index];
            }

            if (Current != null)
            {
                if (isCheckReachable && !SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController.IsReachable(PointToWorld(Current.joinPoint)))
                {
                    Current = null;
                }
            }
            Debug.Log("SetCurrent:" + Current);
            return Current;
        }

		public void SetActionPoints (List<ActionPoint> actionPoints) {
			// Replaces the list reference as given; Current is left as it was and may still refer
			// to an element of the old list.
			offsetActionPoints = actionPoints;
		}
    }
}
