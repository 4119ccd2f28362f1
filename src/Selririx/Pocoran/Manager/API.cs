/*
 * Shortcut for common API calls. GetQuests creates a new QuestModelDao on each call and passes the
 * callbacks to its Download.
 */
using System;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Manager
{
	/// <summary>
	/// よく使うAPI呼び出しの窓口
	/// </summary>
	public static class API
	{
		/// <summary>
		/// ユーザーのクエスト一覧
		/// </summary>
		public static void GetQuests(Action<QuestModel[]> onNext, Action<Exception> onError)
		{
			new QuestModelDao().Download(onNext, onError);
		}
	}
}
