using System;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controller {
    /// <summary>
    /// エリア入力: プレーヤーがエリアに入ったか・出たかを知らせる
    /// </summary>
    public interface IAreaInput : ISwitchNotifier {
        /// <summary>エリア内にいるか</summary>
        IReadOnlyReactiveProperty<bool> InArea { get; }

        /// <summary>位置の流れを監視してエリア判定を始める</summary>
        void Enable(IObservable<Vector3> positions);

        /// <summary>対象の位置を監視してエリア判定を始める</summary>
        void Enable(Transform target);

        /// <summary>位置がエリア内か</summary>
        bool IsInArea(Vector3 position);
    }
}
