/*
 * Refreshes the player's exp, candy, diamond and first-purchase time from the server, skipping any
 * call made within a minute of the last applied refresh. The fetched values are copied into the
 * status object that UserDataManager returns.
 */
using Selririx.Framework;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using System;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
	public class UserStatusDao : DaoBase<UserStatus>
	{
		/// <summary>
		/// Static, so all instances share it. It is set only when a response is applied, so a
		/// failed call does not start the one-minute wait.
		/// </summary>
		private static DateTime latestCheckTime = DateTime.MinValue;

		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/users/@me/status";
			}
		}

		protected override bool IsShowRetryPopup
		{
			get
			{
				return false;
			}
		}

		public override bool ReqireAuthorization
		{
			get
			{
				return true;
			}
		}

		public void Request(Action<UserStatus> onNext)
		{
			// For example, a call 40 seconds after the last refresh is 0.67 minutes apart, so it
			// returns without calling onNext.
			if ((DateTime.Now - UserStatusDao.latestCheckTime).TotalMinutes < 1)
			{
				return;
			}
			// This object acts as a liveness marker: if Unity has destroyed it, for example on a
			// scene change, the callback does nothing.
			GameObject obj = new GameObject("LoadUserStatus");
			this.Download(delegate(UserStatus a)
			{
				if (obj != null)
				{
					UserStatusDao.latestCheckTime = DateTime.Now;
					UserStatus status = ApplicationMonoBehaviour<UserDataManager>.Instance.GetStatus();
					status.exp = a.exp;
					status.candy = a.candy;
					status.diamond = a.diamond;
					status.FirstPurchasedAt = a.FirstPurchasedAt;
					if (onNext != null)
					{
						onNext(a);
					}
					UnityEngine.Object.Destroy(obj);
				}
			});
		}
	}
}
