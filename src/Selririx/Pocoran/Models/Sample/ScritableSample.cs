/*
 * Asset listing Test entries, each a text with an index.
 */
namespace Selririx.Pocoran.Models.Sample
{
    using UnityEngine;

    public class ScriptableSample : ListingScriptableObject<Test>
    {

    }

    [System.Serializable]
    public class Test
    {
        public string text;
        public int index;
    }
}
