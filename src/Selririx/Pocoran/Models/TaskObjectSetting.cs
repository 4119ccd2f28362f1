/*
 * Serializable pair of flags for task object setup.
 */
namespace Selririx.Pocoran.Models
{
    using System;
    using UnityEngine;

    [Serializable]
    public class TaskObjectSetting
    {
        //Parent.SetParentは「worldPositionStays=false」が最適と判定
        public bool WorldPositionStays;

        //全てのドロップポイント無効化
        public bool SetAllObstacle;
    }
}
