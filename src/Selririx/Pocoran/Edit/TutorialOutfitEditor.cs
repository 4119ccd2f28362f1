/*
 * Empty component whose attribute makes Unity keep a TutorialManekin beside it.
 */
using Selririx.Pocoran.Controller;

using UnityEngine;

namespace Selririx.Pocoran.Edit
{
    [RequireComponent(typeof(TutorialManekin))]
    public class TutorialOutfitEditor : MonoBehaviour
    {
    }
}
