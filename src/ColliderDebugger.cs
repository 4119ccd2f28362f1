/*
 * Draws the outline of the attached polygon collider with the attached line renderer. Start sets
 * up the renderer and subscribes to per-frame updates, and the outline is rebuilt whenever the
 * local position differs from the previous frame, including the first frame.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
[RequireComponent(typeof(PolygonCollider2D))]
public class ColliderDebugger : MonoBehaviour{
    PolygonCollider2D col;
    LineRenderer ren;

    void Start(){
        col = GetComponent<PolygonCollider2D>();

        ren = GetComponent<LineRenderer>();
        // Collider points are in the object's local space, so the line is drawn in local space too
        // for the two to line up.
        ren.useWorldSpace = false;
        ren.SetWidth(0.1f, 0.1f);

        col = GetComponent<PolygonCollider2D>();

        this.UpdateAsObservable()
            .Select(_ => transform.localPosition)
            .DistinctUntilChanged()
            .Subscribe(e => {
                RefreshRenderer();
            })
            .AddTo(this);
        
    }

    void RefreshRenderer(){
        var points = col.points;

        // One extra vertex repeats the first point so the loop closes; a four-point collider gives
        // five vertices.
        ren.SetVertexCount(points.Length + 1);
        for(int i = 0; i < points.Length; i++){
            ren.SetPosition(i, points[i]);
        }

        ren.SetPosition(points.Length, points[0]);
    }
}
