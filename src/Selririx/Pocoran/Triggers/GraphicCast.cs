/*
 * Overrides the mesh-based OnPopulateMesh and clears the mesh after the base fills it, so the
 * Graphic has no visible geometry.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Triggers
{
	/// <summary>
	/// 親GameObjectのイベントトリガーを受け取る
	/// </summary>
    public class GraphicCast : Graphic
    {
        [System.Obsolete("Use OnPopulateMesh(VertexHelper vh) instead.")]
        protected override void OnPopulateMesh(Mesh m)
        {
            base.OnPopulateMesh(m);
            m.Clear();
        }
    }
}
