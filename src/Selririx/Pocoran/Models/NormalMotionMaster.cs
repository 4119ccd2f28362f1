/*
 * Asset listing NormalMotion entries, which carry no fields.
 */
namespace Selririx.Pocoran.Models
{
    using UnityEngine;

    public class NormalMotionMaster : ListingScriptableObject<NormalMotion>
    {
       
    }
}
