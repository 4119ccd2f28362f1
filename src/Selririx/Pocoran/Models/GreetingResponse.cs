/*
 * Defines the greeting reply, with its result, Requirement and updated user caches, in Models, and
 * the GreetingResult it refers to, a greeting id with a status gain, in Model.
 */
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Common;

namespace Selririx.Pocoran.Models
{
    public class GreetingResponse
    {
        public Selririx.Pocoran.Model.GreetingResult result;
        public Requirement requirement;
        public UserCache[] updateUserCaches;
    }
}

namespace Selririx.Pocoran.Model
{
    public class GreetingResult
    {
        public long greetingId;
        public Selririx.Pocoran.Models.StatusGain statusGain;
    }
}
