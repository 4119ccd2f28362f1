/*
 * Lets an implementer adjust a spawn position, rotation and direction in place through ref
 * parameters.
 */
using UnityEngine;

namespace Selririx.Pocoran.Controller {
    /// <summary>
    /// 出現位置・向きを補正して選ぶ
    /// </summary>
    public interface IAppearancePositionCorrectSelectable {
        void CorrectSelect(ref Vector3 position, ref int rotation, ref Vector3 direction);
    }
}
