/*
 * Holds background image URLs with row and column counts that default to 10 by 16; GetUrlAt
 * indexes urls directly, and ToString shows only the first URL.
 */
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	public class BackgroundImageInfo
	{
		public int rownum = 10;
		public int colnum = 16;
		public string[] urls;

		public string GetUrlAt(int index)
		{
			return this.urls[index];
		}
		
		public override string ToString()
		{
			return string.Format("[BackgroundImageInfo: rownum={0}, colnum={1}, urls.Length={2}, urls={3}]", this.rownum, this.colnum, this.urls.Length, this.urls[0]);
		}
	}
}
