/*
 * Base asset type whose content is the serialized list datas; each subclass fixes the element
 * type.
 */
namespace Selririx.Pocoran.Models
{
    using System.Collections.Generic;
    using UnityEngine;

    public abstract class ListingScriptableObject<T> : ScriptableObject
    {
        public List<T> datas;
    }
}
