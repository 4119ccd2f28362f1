/*
 * Pairs an event id with a required point amount.
 */
namespace Selririx.Pocoran.Models
{
    public class RequiredEventPoint
    {
        public long eventId;
        public long amount;
    }
}
