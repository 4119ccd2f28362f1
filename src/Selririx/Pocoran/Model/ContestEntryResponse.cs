/*
 * Declares an empty serializable class, so deserializing into it keeps no data.
 */
using System;
namespace Selririx.Pocoran.Model
{
    [System.Serializable]
    public class ContestEntryResponse
    {
    }
}
