/*
 * Asset listing the natural object master records.
 */
namespace Selririx.Pocoran.Models
{
    using UnityEngine;

    public class NaturalObjectMaster : ListingScriptableObject<NaturalObjectMasterData>
    {
    }
}
