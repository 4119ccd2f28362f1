/*
 * Pairs a mapped field object result with its requirement.
 */
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
    public class FieldObjectInfo
    {
        public MappedFieldObjectResponse result;
        public Requirement requirement;
    }
}
