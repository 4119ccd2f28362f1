/*
 * Holds a single flag telling whether announcements remain unread.
 */
namespace Selririx.Pocoran.Model
{
	public class AnnouncementStatus
	{
		public bool unread;
	}
}
