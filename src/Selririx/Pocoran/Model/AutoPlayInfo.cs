using System;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// おまかせで進める時の情報
    /// </summary>
    [Serializable]
    public class AutoPlayInfo
    {
        /// <summary>プレイヤーを出す位置</summary>
        public Vector3 displayPosition;
    }
}
