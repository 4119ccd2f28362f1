/*
 * Recast result for a field object instance, paired with its requirement.
 */
using UnityEngine;

namespace Selririx.Pocoran.Models
{
    public class FieldObjectRecastResponse
    {
        public FieldObjectInstance result;
        public Requirement requirement;
    }
}
