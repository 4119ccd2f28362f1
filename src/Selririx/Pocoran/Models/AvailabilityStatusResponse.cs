/*
 * Reports whether a task is available. IsAvailable is true only when IsAllCheckSuccess and
 * isAvailableDate are both true, and checkList holds the result of each named check.
 */
using Selririx.Pocoran.Controller;

namespace Selririx.Pocoran.Models
{
    public class AvailabilityStatusResponse
    {
        public TaskAvailabilityType AvailabilityType { get; set; }
        public bool IsAllCheckSuccess { get; set; }
        public bool isAvailableDate;
        public AvailabilityStatusCheckList[] checkList;
        public bool IsAvailable
        {
            get { return IsAllCheckSuccess && isAvailableDate; }
        }
    }

    public class AvailabilityStatusCheckList
    {
        public string name;
        public bool result;
    }
}
