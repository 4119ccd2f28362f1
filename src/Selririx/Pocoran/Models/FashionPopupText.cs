/*
 * Asset listing key and text pairs used as popup text entries.
 */
namespace Selririx.Pocoran.Models
{
    using UnityEngine;

    public class FashionPopupText : ListingScriptableObject<FashionPopupTextData>
    {
    }

    [System.Serializable]
    public class FashionPopupTextData
    {
        public string key;
        public string text;
    }
}
