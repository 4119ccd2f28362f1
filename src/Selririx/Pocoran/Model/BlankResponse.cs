/*
 * Reports success when result is true or no message came back.
 */
using System;

namespace Selririx.Pocoran.Model
{
	[Serializable]
	public class BlankResponse
	{
		public bool result;
		public string message;

		public bool Success { get { return result || string.IsNullOrEmpty(message); } }
	}
}
