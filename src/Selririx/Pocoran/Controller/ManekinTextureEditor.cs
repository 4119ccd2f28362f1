/*
 * Empty component whose attribute makes Unity keep a SkeletonAnimation beside it.
 */
using Spine.Unity;

using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    [RequireComponent(typeof(SkeletonAnimation))]
    public class ManekinTextureEditor : MonoBehaviour
    {

    }
}
