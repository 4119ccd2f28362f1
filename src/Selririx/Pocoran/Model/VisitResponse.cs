using System;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 訪問レスポンス
	/// </summary>
	[Serializable]
	public class VisitResponse{

        /// <summary>
        /// 訪問の際の要素
        /// </summary>
        public VisitingResult result;

        /// <summary>
        /// 必要素材
        /// </summary>
        public Requirement requirement;
    }
}
