/*
 * Turns every target object on or off whenever the IAreaInput on the same object reports a switch.
 * Without that component, nothing changes.
 */
using System;
using Selririx.Framework;
using UnityEngine;
using UniRx;

namespace Selririx.Pocoran.Controller {
    /// <summary>
    /// エリア範囲制御コンポーネント
    /// </summary>
    public class AreaActiveSwitcher : CustomMonoBehaviour {
        [SerializeField]
        private GameObject[] targets;

        private void Start() {
            var areaInput = GetComponent(typeof(IAreaInput)) as IAreaInput;
            if (areaInput != null) {
                areaInput.OnSwitchAsObservable.Subscribe(SetActive);
            }
        }

        private void SetActive(bool active) {
            for (int i = 0; i < targets.Length; i++) {
                targets[i].SetActive(active);
            }
        }
           
    }
}
