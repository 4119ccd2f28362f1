/*
 * Serializable type with no members, used as the element type of NormalMotionMaster.
 */
namespace Selririx.Pocoran.Models
{
    using UnityEngine;

    [System.Serializable]
    public class NormalMotion
    {
    }
}
