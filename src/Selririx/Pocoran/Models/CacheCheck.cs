/*
 * Plain data pair of an API path string and an MD5 checksum.
 */
using System;

namespace Selririx.Pocoran.Models {
	public class CacheCheck {
		/// <summary>APIコール</summary>
		public String apiPath { get; set; }

		/// <summary>MD5</summary>
		public String md5CheckSum { get; set; }
	}
}
