using System;
using UnityEngine;

namespace Selririx.Pocoran.Models
{
    /// <summary>
    /// リストに表示するためのフィールド情報クラス
    /// </summary>
    [Serializable]
    public class UserRoom : GridItem
    {
    }
}
