/*
 * Empty component whose attribute makes Unity keep a NaturalObjectEditor beside it.
 */
using UnityEngine;

namespace Selririx.Pocoran.Edit
{
    [RequireComponent(typeof(NaturalObjectEditor))]
    public class NOEditInspector : MonoBehaviour
    {
    }
}
