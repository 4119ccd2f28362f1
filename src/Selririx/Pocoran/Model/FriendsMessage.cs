/*
 * Wraps a list of message strings for deserialization.
 */
using System.Collections.Generic;

namespace Selririx.Pocoran.Model
{
    public class FriendsMessage
    {
        public List<string> messages;
    }
}
