/*
 * Pairs an API path and hash with that path's JSON payload array.
 */
namespace Selririx.Pocoran.Model
{
	public class BulkCacheResponse
    {
		public string apiPath;
		public string hash;
		public object[] json;
	}
}
