using System;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// 訪問の成果
    /// </summary>
    [Serializable]
    public class VisitingResult
    {
        /// <summary>
        /// ステータスゲッン
        /// </summary>
        public StatusGain statusGain;
    }
}
