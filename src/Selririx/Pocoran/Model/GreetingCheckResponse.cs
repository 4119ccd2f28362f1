/*
 * Wraps an array of GreetingResult entries, each holding a greeting id and a status gain.
 */
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Model
{
    [System.Serializable]
    public class GreetingCheckResponse
    {
        public GreetingResult[] result;
    }
}
