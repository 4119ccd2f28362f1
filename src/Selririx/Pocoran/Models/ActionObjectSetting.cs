/*
 * Serializable settings object holding a single Renderer reference named TapRenderer.
 */
using System;
using UnityEngine;

namespace Selririx.Pocoran.Models {

    [Serializable]
    public class ActionObjectSetting {
        public Renderer TapRenderer;
    }
}
