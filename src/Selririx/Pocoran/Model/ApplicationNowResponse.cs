/*
 * Carries the current time as a DateTime in one field.
 */
using System;

namespace Selririx.Pocoran.Model
{
	public class ApplicationNowResponse
	{
		public DateTime now;
	}
}
