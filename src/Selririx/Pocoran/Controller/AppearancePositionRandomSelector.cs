/*
 * Replaces an appearance position, rotation and direction with one entry picked at random from an
 * inspector list.
 */
using System;
using UnityEngine;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
	public class AppearancePositionRandomSelector : CustomMonoBehaviour, IAppearancePositionCorrectSelectable {
		[SerializeField]
		private AppearanceTransform[] appearanceTransforms;

		#region Interface.

		/// <summary>
		/// With an empty list, the ref arguments keep the values the caller passed in.
		/// Random.Range(0, Length) with int bounds never returns Length, so for three entries the
		/// index is 0, 1 or 2.
		/// </summary>
		public void CorrectSelect(ref Vector3 position, ref int rotation, ref Vector3 direction) {
		    if (appearanceTransforms.Length > 0) {
                var select = appearanceTransforms[UnityEngine.Random.Range(0, appearanceTransforms.Length)];
				position = select.Position;
				rotation = select.Rotation;
				direction = select.Direction;
		    }
		}

		#endregion

        [Serializable]
        public class AppearanceTransform {
            [SerializeField]
            private Vector3 position;

            /// <summary>
            /// The 0–180 limit is applied only in the inspector, not to values set by code.
            /// </summary>
            [SerializeField, Range(0, 180)]
            private int rotation;

            [SerializeField]
            private Vector3 direction;

            public Vector3 Position {
                get {
                    return position;
                }
            }

            public int Rotation {
                get {
                    return rotation;
                }
            }

            public Vector3 Direction {
                get {
                    return direction;
                }
            }
        }
	}
}
