/*
 * Keeps a per-user cache of the hammer chosen for each user, filled from HammerDao requests either
 * at random or by hammer id. Both selection methods remove the cached entry first and write the
 * new hammer only when the request emits, so the key is absent while a request is in flight.
 * GetHammerAsync covers that gap: it returns the cached value at once, or waits for the next add
 * for that user id.
 */
using System;
using UnityEngine;
using UniRx;
using System.Linq;

using Selririx.Pocoran.Model;
using Selririx.Pocoran.Dao;

public class EnhanceManager : Selririx.Framework.SingletonMonoBehaviour<EnhanceManager>
{
	/// <summary>
	/// Keyed by user id; a ReactiveDictionary so GetHammerAsync can observe additions.
	/// </summary>
	ReactiveDictionary<long, Hammer> hammers = new ReactiveDictionary<long, Hammer>();

	public static bool IsSelectedHamemr(long userId)
	{
		return Instance.hammers.ContainsKey(userId);
	}

	public static bool ClearCache(long userId)
	{
		return Instance.hammers.Remove(userId);
	}

	public static System.IObservable<Hammer> SelectRandomHammer(long userId)
	{
		ClearCache(userId);
		// Only the first element of the response is read, matching the single user id requested.
		return HammerDao.Request(new long[] { userId }).Select(x => {

			var hammersData = x[0];

			// Random.Range with int bounds excludes the maximum, so with 3 hammers the index is 0,
			// 1 or 2.
			var randomIndex = UnityEngine.Random.Range(0, hammersData.hammer.Length);
			var randomHammer = hammersData.hammer[randomIndex];

			Instance.hammers[userId] = randomHammer;

			return randomHammer;
		});
	}

	public static System.IObservable<Hammer> SelectHammer(long userId, long hammerId)
	{
		ClearCache(userId);
		return HammerDao.Request(new long[] { userId }).Select(x => {

			var hammer = x[0].hammer.FirstOrDefault(h => h.hammerId == hammerId);

			if(hammer == null)
			{
				// Thrown inside Select, so the caller receives it as OnError on the returned
				// observable, not as a direct exception.
				throw new System.NullReferenceException("Hammer is null");
			}

			Instance.hammers[userId] = hammer;

			return hammer;
		} );
	}

	public static Hammer GetHammerSync(long userId)
	{
		var hammers = Instance.hammers;
		if(hammers.ContainsKey(userId))
		{
			return hammers[userId];
		}
		return null;
	}

	public static System.IObservable<Hammer> GetHammerAsync(long userId)
	{
		var hammers = Instance.hammers;
		if (hammers.ContainsKey(userId))
		{
			return Observable.Return(hammers[userId]);
		}

		// Take(1) ends the stream after the first add for this user id.
		return hammers.ObserveAdd().Where(x => x.Key == userId).Select(x => x.Value).Take(1);
	}

}
