/*
 * Decides whether the player stands inside an elliptical area around this object, and can flash
 * the ellipse outline when the player is outside. Awake derives both radii from IsometricUtil's
 * tile sizes and effectiveAreaSize, and caches their squares for InvokeEffect. The outline uses
 * the LineRenderer. It is set up and hidden in Awake when isShowArea is set, and it stays enabled
 * only while ShowArea runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Managers.Outing;

namespace Selririx.Pocoran.Controller
{
	public class DefaultRaidController : RaidBaseController
	{
		[ SerializeField ]
		private int effectiveAreaSize = 12;

		[ SerializeField ]
		private bool isShowArea;

		[ SerializeField ]
		private int segments = 30;

		[ SerializeField ]
		private LineRenderer line;

		[ SerializeField ]
		private float[] alphaValues = new [] { 0.4f, 0.8f, 1f, 0.8f, 0.6f, 0.4f, 0.2f, 0f };

		private float xRadius;
		
		private float yRadius;

		private float xRadiusPowerOfTwo;
		
		private float yRadiusPowerOfTwo;


		#region event
		
		private void Awake()
		{
			xRadius = IsometricUtil.Width * this.effectiveAreaSize / 2f;
			yRadius = IsometricUtil.Depth * this.effectiveAreaSize / 2f;

			xRadiusPowerOfTwo = xRadius * xRadius;
			yRadiusPowerOfTwo = yRadius * yRadius;

			if ( this.isShowArea ) {
				this.line.SetVertexCount( this.segments + 1 );
				this.line.enabled = false;
			}
		}
		
		#endregion event


		#region override method

		protected override void InvokeEffect( Action<bool> result , Vector3 playerPos ) {
			var center = this.transform.position;

			var xIsometricDistance = playerPos.x - center.x;
			var yIsometricDistance = playerPos.y - center.y;

			// This is the ellipse equation shifted by -1, so a value of zero or less means the
			// player is inside or on the edge. A player at exactly xRadius on x and 0 on y gives 1
			// - 1 = 0, which is inside. A player at 0.8 of each radius gives 0.64 + 0.64 - 1 =
			// 0.28, which is outside.
			var distanceWeight = ( xIsometricDistance * xIsometricDistance / xRadiusPowerOfTwo ) + ( yIsometricDistance * yIsometricDistance / yRadiusPowerOfTwo ) - 1;

			if ( distanceWeight <= 0 ) {
				result( true );
			} else {
				result( false );

				if ( this.isShowArea ) {
					StartCoroutine( this.ShowArea( center ) );	
				}
			}
		}
		
		#endregion override method


		#region extract method

		IEnumerator ShowArea( Vector3 center ) {
			
			this.line.enabled = true;

			// Each pass sets segments + 1 points, stepping 360/segments degrees, so the last point
			// closes the loop. The angle keeps accumulating across passes, but every point still
			// lies on the ellipse. The eight default alpha steps take 0.1 s each, about 0.8 s in
			// total.
			var angle = 20f;
			for ( int j = 0; j < this.alphaValues.Length; j++ ) {
				for (int i = 0; i < ( this.segments + 1 ); ++i)
				{
					var x = Mathf.Sin(Mathf.Deg2Rad * angle) * xRadius;
					var y = Mathf.Cos(Mathf.Deg2Rad * angle) * yRadius;
					
					this.line.SetPosition( i, new Vector3( x + center.x, y + center.y ) );

					angle += ( 360f / this.segments );
				}

				var color = this.line.material.color;
				this.line.material.color = new Color( color.r, color.g, color.b, this.alphaValues[ j ] );
				
				yield return new WaitForSeconds(0.1f);
			}
			this.line.enabled = false;
		}

		#endregion extract method
		
	}
}
