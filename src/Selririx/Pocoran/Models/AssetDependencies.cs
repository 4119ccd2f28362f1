/*
 * Asset listing string pairs, each giving an assetbundle name and one name in its dependence
 * field.
 */
namespace Selririx.Pocoran.Models
{
    using UnityEngine;

    public class AssetDependencies : ListingScriptableObject<AssetDependence>
    {
    }

    public class AssetDependence
    {
        public string assetbundle;
        public string dependence;
    }
}
