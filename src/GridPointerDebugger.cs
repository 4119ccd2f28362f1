/*
 * Logs the isometric grid position of each left mouse click, for debugging.
 */
using Selririx.Pocoran.Utils;
using JetBrains.Annotations;
using UnityEngine;
using Selririx.Framework;
using UnityEngine.EventSystems;
using UniRx;
using UniRx.Triggers;

public class GridPointerDebugger : CustomMonoBehaviour
{


	//ポインターの座標をログを渡して表示するデバッグ機能
	public void Awake ()
	{
		// Lets through only the frame in which the left button went down, so holding the button
		// logs one line per click.
		Observable.Where ( this.UpdateAsObservable (), _ => {
            if ( Input.GetMouseButtonDown(0) )
                return true;
            return false;
        } )
			.Subscribe ( _ => {
        // The screen position is converted to world space through the main camera, then to
        // isometric coordinates through IsometricUtil.
        var worldPostion = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        var porjectionPosition = IsometricUtil.WorldToIsometricPoint(worldPostion);
        Debug.Log("ISOMETRIC POS x " + porjectionPosition.x + "/ y " + porjectionPosition.y);
        
			} );
	}
}
