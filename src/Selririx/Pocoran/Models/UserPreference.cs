/*
 * Serializable record whose one field holds the notification settings, created non-null.
 */
using System;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// ユーザーの設定(通知など)
	/// </summary>
	[Serializable]
	public class UserPreference : RecordBase
	{
		public Notification notification = new Notification();
	}
}
