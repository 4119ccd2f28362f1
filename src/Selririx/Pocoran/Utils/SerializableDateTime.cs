/*
 * Stores serialized date and time parts and builds a DateTime from them.
 */
using System;
using UnityEngine;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// インスペクタで設定できる日時
	/// </summary>
	[Serializable]
	public class SerializableDateTime
	{
		[SerializeField] private int year = 2000;
		[SerializeField] private int month = 1;
		[SerializeField] private int day = 1;
		[SerializeField] private int hour;
		[SerializeField] private int minute;
		[SerializeField] private int second;

		public DateTime GetValue()
		{
			// Out-of-range parts, such as month 13, make the DateTime constructor throw.
			return new DateTime(year, month, day, hour, minute, second);
		}
	}
}
