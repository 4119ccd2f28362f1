/*
 * Holds the created UserIsland, its Requirement and the updated cache names; Execute consumes the
 * requirement's diamonds and candy, then calls Init on the top menu candy element.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using System.Collections.Generic;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// レスポンス用モデル
    /// 離島作成
    /// </summary>
	public class IslandCreateResponse
	{
		public UserIsland result;
		public Requirement requirement;
		public List<string> updateUserCaches;

        public void Execute()
        {
            // Without a requirement, nothing is consumed and the candy element is not touched.
            if (requirement != null)
            {
                requirement.ConsumeDiamondAndCandy();

                Menu.Instance.topMenu.candy.Init();
            }
        }
	}
}
