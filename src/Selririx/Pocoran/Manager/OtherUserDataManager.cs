/*
 * Caches other users' profiles by user id. Cached profiles are delivered synchronously. Missing
 * ones are fetched through OtherUserInformationDao, stored, then delivered. GetFromCache never
 * fetches. DeleteFromCache and Remove both evict an entry, and only Remove reports whether one
 * existed.
 */
namespace Selririx.Pocoran.Manager
{
	using System;
	using System.Collections.Generic;
	using Selririx.Framework;
	using Selririx.Pocoran.Dao;
	using Selririx.Pocoran.Model;
	using UniRx;

	public class OtherUserDataManager : SingletonMonoBehaviour<OtherUserDataManager>
	{
		private Dictionary<long, OtherUserInformation> datas = new Dictionary<long, OtherUserInformation>();

		public void Get(long userId, Action<OtherUserInformation> onComplete, Action<Exception> onError)
		{
			if (this.datas.ContainsKey(userId))
			{
				if (onComplete != null)
				{
					onComplete(this.datas[userId]);
				}
			}
			else
			{
				OtherUserInformationDao otherUserInformationDao = new OtherUserInformationDao();
				// Two calls for the same uncached id each start a fetch, and the later result
				// overwrites the earlier. AddTo ties the subscription to this GameObject, so it is
				// disposed when the object is destroyed.
				otherUserInformationDao.GetProfileAsObservable(userId).Subscribe(delegate (OtherUserInformation x)
				{
					this.datas[userId] = x;
					if (onComplete != null)
					{
						onComplete(x);
					}
				}, onError).AddTo(base.gameObject);
			}
		}

		public OtherUserInformation GetFromCache(long userAccountId)
		{
			OtherUserInformation result = null;
			if (this.datas.TryGetValue(userAccountId, out result))
			{
				return result;
			}
			return null;
		}

		public void DeleteFromCache(long userAccountId)
		{
			if (this.datas.ContainsKey(userAccountId))
			{
				this.datas.Remove(userAccountId);
			}
		}

		public bool Remove(long userId)
		{
			return this.datas.Remove(userId);
		}
	}
}
