/*
 * Response wrapper holding the flower beds returned by a watering check.
 */
using System.Collections.Generic;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// フレンドからの水やりを確認した結果（水やりで育った花壇）
	/// </summary>
	public class WateringCheckResponse
	{
		public class Result
		{
			public List<FlowerBed> flowerBeds;
		}

		public Result result;
	}
}
