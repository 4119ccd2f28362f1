/*
 * Says whether a field task can run. reason defaults to empty, so the day_limit and event_point
 * checks are both false when no reason was given.
 */
namespace Selririx.Pocoran.Models
{
    public class FieldTaskPrepareResponse
    {
        public bool canExecute;
        public string reason = string.Empty;
        public bool IsLimit
        {
            get
            {
                return (this.reason == "day_limit");
            }
        }
        public bool IsPointError
        {
            get
            {
                return (this.reason == "event_point");
            }
        }
    }
}
