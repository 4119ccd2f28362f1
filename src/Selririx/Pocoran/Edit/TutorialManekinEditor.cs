/*
 * Empty component whose attribute makes Unity keep a SkeletonAnimation beside it.
 */
using Spine.Unity;

using UnityEngine;

namespace Selririx.Pocoran.Edit
{
    [RequireComponent(typeof(SkeletonAnimation))]
    public class TutorialManekinEditor : MonoBehaviour
    { }
}
