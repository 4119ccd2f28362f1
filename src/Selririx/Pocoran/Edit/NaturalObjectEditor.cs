/*
 * Declares no members, so it adds no runtime behaviour of its own.
 */
using UnityEngine;

namespace Selririx.Pocoran.Edit
{
    public class NaturalObjectEditor : MonoBehaviour
    {
    }
}
