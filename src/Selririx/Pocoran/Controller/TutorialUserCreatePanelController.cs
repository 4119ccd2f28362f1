/*
 * Panel for the first avatar choice. Create hands the chosen outfit and both callbacks to a new
 * UserCreateDao request.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 最初のアバター選びでユーザーを作るパネル(中身はシーンに置かれる)
	/// </summary>
	public class TutorialUserCreatePanelController : UIMonoBehaviour
	{
		/// <summary>
		/// 選んだ服でユーザーを作る
		/// </summary>
		public void Create(UserOutfit outfit, Action onComplete, Action<Exception> onError)
		{
			new UserCreateDao().Request(outfit, onComplete, onError);
		}
	}
}
