/*
 * Adds extension methods that shorten common Unity chores: waiting before running a callback, and
 * changing a single component of a position, scale, rotation, size or color. Unity hands these
 * values back as struct copies, so every setter reads the current value, builds a new vector or
 * color with one or two parts replaced, and assigns the whole value back. Each setter returns its
 * receiver, so calls can be chained, e.g. t.SetLocalPositionX(0).AddLocalPositionY(10). The two
 * waits run as coroutines on the MonoBehaviour they are called on, so that object's lifetime
 * decides whether the callback ever runs.
 */
using System;
using System.Collections;

using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

using Debug = UnityEngine.Debug;
using Selririx.Pocoran.Util;
using Selririx.Framework;

namespace Selririx.Pocoran.Util
{
        /// <summary>
        /// コロメ拡張機能
        /// </summary>
        public static class ColomeExtensions {



                #region CS

                // 配列拡張
                public static void ForEach<T>(this T[] array, Action<T> action) {
                        // Array.ForEach throws ArgumentNullException when array or action is null,
                        // so a null array fails here rather than doing nothing.
                        Array.ForEach(array, action);
                }

                #endregion

                #region MonoBehaviour

                // 1フレームだけ待つ
                public static void WaitOneFrame(this MonoBehaviour m, Action action) {
                        // The coroutine belongs to m: if m is destroyed or its GameObject is
                        // deactivated before the next frame, the coroutine stops and action is
                        // never invoked. Starting it on an inactive GameObject fails.
                        m.StartCoroutine(WaitOneFrame(action));
                }

                private static IEnumerator WaitOneFrame(Action action) {
                        // Yielding null resumes the coroutine on the next frame, after that
                        // frame's Update, so action sees state changed during the current frame.
                        yield return null;
                        action();
                }

                // N秒だけ待つ
                public static void Wait(this MonoBehaviour m, float delay, Action action) {
                        // Like WaitOneFrame, the callback depends on m staying alive and its
                        // GameObject staying active for the full delay.
                        m.StartCoroutine(Wait(delay, action));
                }

                private static IEnumerator Wait(float delay, Action action) {
                        // WaitForSeconds counts scaled time, so with Time.timeScale at 0 the wait
                        // never ends, and at 0.5 a delay of 2 takes about 4 real seconds.
                        yield return new WaitForSeconds(delay);
                        action();
                }

                // RECTTransformに変換する
                public static RectTransform GetRectTransform(this MonoBehaviour m) {
                        // The as cast yields null when the object has a plain Transform instead of
                        // a RectTransform, i.e. it is not a UI element, so callers must check
                        // before use.
                        return m.transform as RectTransform;
                }

                #endregion

                #region Transform



                // ローカルpositionのX値を設定する
                public static Transform SetLocalPositionX(this Transform t, float value) {
                        // Local values are in the parent's space. Because localPosition is a
                        // struct, the new vector has to be assigned back whole, and the untouched
                        // axes are copied from the current value.
                        t.localPosition = new Vector3(value, t.localPosition.y, t.localPosition.z);
                        return t;
                }

                // ローカルpositionのX値を加算する
                public static Transform AddLocalPositionX(this Transform t, float value) {
                        // Adds to the current value instead of replacing it, e.g. x = 3 with value
                        // -5 gives x = -2.
                        t.localPosition = new Vector3(t.localPosition.x + value, t.localPosition.y, t.localPosition.z);
                        return t;
                }

                // ローカルpositionのY値を設定する
                public static Transform SetLocalPositionY(this Transform t, float value) {
                        t.localPosition = new Vector3(t.localPosition.x, value, t.localPosition.z);
                        return t;
                }

                // ローカルpositionのY値を加算する
                public static Transform AddLocalPositionY(this Transform t, float value) {
                        t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y + value, t.localPosition.z);
                        return t;
                }

                // ローカルpositionのZ値を設定する
                public static Transform SetLocalPositionZ(this Transform t, float value) {
                        t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, value);
                        return t;
                }

                // ローカルpositionのZ値を加算する
                public static Transform AddLocalPositionZ(this Transform t, float value) {
                        t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, t.localPosition.z + value);
                        return t;
                }

                // ローカルpositionのX値Y値を設定する
                public static Transform SetLocalPositionXY(this Transform t, float x, float y) {
                        // Z is kept, which suits 2D layouts where only the plane coordinates
                        // change.
                        t.localPosition = new Vector3(x, y, t.localPosition.z);
                        return t;
                }

                // ローカルpositionのX値Y値を加算する
                public static Transform AddLocalPositionXY(this Transform t, float x, float y) {
                        t.localPosition = new Vector3(t.localPosition.x + x, t.localPosition.y + y, t.localPosition.z);
                        return t;
                }

                // positionのX値を設定する
                public static Transform SetPositionX(this Transform t, float value) {
                        // The position family works in world space, so the result depends on every
                        // parent's transform; with a parent scaled 2x, moving world X by 10 moves
                        // local X by 5.
                        t.position = new Vector3(value, t.position.y, t.position.z);
                        return t;
                }

                // positionのX値を加算する
                public static Transform AddPositionX(this Transform t, float value) {
                        // The world position is read and written back in one step, and the local
                        // position is derived from it.
                        t.position = new Vector3(t.position.x + value, t.position.y, t.position.z);
                        return t;
                }

                // positionのY値を設定する
                public static Transform SetPositionY(this Transform t, float value) {
                        t.position = new Vector3(t.position.x, value, t.position.z);
                        return t;
                }

                // positionのY値を加算する
                public static Transform AddPositionY(this Transform t, float value) {
                        t.position = new Vector3(t.position.x, t.position.y + value, t.position.z);
                        return t;
                }

                // positionのZ値を設定する
                public static Transform SetPositionZ(this Transform t, float value) {
                        t.position = new Vector3(t.position.x, t.position.y, value);
                        return t;
                }

                // positionのZ値を加算する
                public static Transform AddPositionZ(this Transform t, float value) {
                        t.position = new Vector3(t.position.x, t.position.y, t.position.z + value);
                        return t;
                }

                // positionのX値Y値を設定する
                public static Transform SetPositionXY(this Transform t, float x, float y) {
                        t.position = new Vector3(x, y, t.position.z);
                        return t;
                }

                // positionのX値Y値を加算する
                public static Transform AddPositionXY(this Transform t, float x, float y) {
                        t.position = new Vector3(t.position.x + x, t.position.y + y, t.position.z);
                        return t;
                }

                // ローカルスケールのX値を設定する
                public static Transform SetLocalScaleX(this Transform t, float value) {
                        // Scale is always local; changing it scales all children with it.
                        t.localScale = new Vector3(value, t.localScale.y, t.localScale.z);
                        return t;
                }

                // ローカルスケールのX値を加算する
                public static Transform AddLocalScaleX(this Transform t, float value) {
                        // Adding to scale is additive, not a multiply: x = 1 with value 0.5 gives
                        // 1.5, and adding -1 to 1 gives 0, which collapses the object.
                        t.localScale = new Vector3(t.localScale.x + value, t.localScale.y, t.localScale.z);
                        return t;
                }

                // ローカルスケールのY値を設定する
                public static Transform SetLocalScaleY(this Transform t, float value) {
                        t.localScale = new Vector3(t.localScale.x, value, t.localScale.z);
                        return t;
                }

                // ローカルスケールのY値を加算する
                public static Transform AddLocalScaleY(this Transform t, float value) {
                        t.localScale = new Vector3(t.localScale.x, t.localScale.y + value, t.localScale.z);
                        return t;
                }

                // ローカルスケールのZ値を設定する
                public static Transform SetLocalScaleZ(this Transform t, float value) {
                        t.localScale = new Vector3(t.localScale.x, t.localScale.y, value);
                        return t;
                }

                // ローカルスケールのZ値を加算する
                public static Transform AddLocalScaleZ(this Transform t, float value) {
                        t.localScale = new Vector3(t.localScale.x, t.localScale.y, t.localScale.z + value);
                        return t;
                }

                // ローカルスケールのX値Y値を設定する
                public static Transform SetLocalScaleXY(this Transform t, float x, float y) {
                        t.localScale = new Vector3(x, y, t.localScale.z);
                        return t;
                }

                // ローカルスケールのX値Y値を加算する
                public static Transform AddLocalScaleXY(this Transform t, float x, float y) {
                        t.localScale = new Vector3(t.localScale.x + x, t.localScale.y + y, t.localScale.z);
                        return t;
                }

                // ローカル回転のX値を設定する
                public static Transform SetLocalRotationX(this Transform t, float value) {
                        // The other two angles are read back from the quaternion's eulerAngles,
                        // which are recomputed each time and may not match what was set: they come
                        // back in 0 to 360, and an X past 90 can return as an equal rotation with
                        // Y and Z shifted by 180.
                        t.localRotation = Quaternion.Euler(value, t.localRotation.eulerAngles.y, t.localRotation.eulerAngles.z);
                        return t;
                }

                // ローカル回転のX値を加算する
                public static Transform AddLocalRotationX(this Transform t, float value) {
                        // Because X is read back from eulerAngles, repeated adds can fail to pile
                        // up: X = 85 plus 10 builds a 95 degree rotation that reads back as X 85
                        // with Y and Z at 180.
                        t.localRotation = Quaternion.Euler(t.localRotation.eulerAngles.x + value, t.localRotation.eulerAngles.y, t.localRotation.eulerAngles.z);
                        return t;
                }

                // ローカル回転のY値を設定する
                public static Transform SetLocalRotationY(this Transform t, float value) {
                        t.localRotation = Quaternion.Euler(t.localRotation.eulerAngles.x, value, t.localRotation.eulerAngles.z);
                        return t;
                }

                // ローカル回転のY値を加算する
                public static Transform AddLocalRotationY(this Transform t, float value) {
                        // Adding 360 gives the same rotation back, since the angles are rebuilt
                        // into a quaternion each call.
                        t.localRotation = Quaternion.Euler(t.localRotation.eulerAngles.x, t.localRotation.eulerAngles.y + value, t.localRotation.eulerAngles.z);
                        return t;
                }

                // ローカル回転のZ値を設定する
                public static Transform SetLocalRotationZ(this Transform t, float value) {
                        t.localRotation = Quaternion.Euler(t.localRotation.eulerAngles.x, t.localRotation.eulerAngles.y, value);
                        return t;
                }

                // ローカル回転のZ値を加算する
                public static Transform AddLocalRotationZ(this Transform t, float value) {
                        t.localRotation = Quaternion.Euler(t.localRotation.eulerAngles.x, t.localRotation.eulerAngles.y, t.localRotation.eulerAngles.z + value);
                        return t;
                }

                // ローカル回転のX値Y値を設定する
                public static Transform SetLocalRotationXY(this Transform t, float x, float y) {
                        // Z is read from eulerAngles and can be remapped the same way as in the
                        // single-axis setters.
                        t.localRotation = Quaternion.Euler(x, y, t.localRotation.eulerAngles.z);
                        return t;
                }

                // ローカル回転のX値Y値を加算する
                public static Transform AddLocalRotationXY(this Transform t, float x, float y) {
                        t.localRotation = Quaternion.Euler(t.localRotation.eulerAngles.x + x, t.localRotation.eulerAngles.y + y, t.localRotation.eulerAngles.z);
                        return t;
                }

                #endregion

                #region RectTransform



                // ローカルpositionのX値を設定する
                public static RectTransform SetAnchoredPositionX(this RectTransform t, float value) {
                        // anchoredPosition is the pivot's offset from the anchor reference point,
                        // not localPosition, so the same value moves the element differently under
                        // different anchor setups.
                        t.anchoredPosition = new Vector2(value, t.anchoredPosition.y);
                        return t;
                }

                // ローカルpositionのX値を加算する
                public static RectTransform AddAnchoredPositionX(this RectTransform t, float value) {
                        // Adds to the anchored X, e.g. 100 plus -30 gives 70.
                        t.anchoredPosition = new Vector2(t.anchoredPosition.x + value, t.anchoredPosition.y);
                        return t;
                }

                // ローカルpositionのY値を設定する
                public static RectTransform SetAnchoredPositionY(this RectTransform t, float value) {
                        t.anchoredPosition = new Vector2(t.anchoredPosition.x, value);
                        return t;
                }

                // ローカルpositionのY値を加算する
                public static RectTransform AddAnchoredPositionY(this RectTransform t, float value) {
                        t.anchoredPosition = new Vector2(t.anchoredPosition.x, t.anchoredPosition.y + value);
                        return t;
                }

                // Widthをゲットする
                public static float GetWidth(this RectTransform t) {
                        // sizeDelta.x is the real width only when the left and right anchors meet;
                        // with anchors stretched across a 1080-wide parent, a value of -40 means
                        // the element is 1040 wide.
                        return t.sizeDelta.x;
                }

                // Heightをゲットする
                public static float GetHeight(this RectTransform t) {
                        return t.sizeDelta.y;
                }

                // Widthを設定する
                public static RectTransform SetWidth(this RectTransform t, float value) {
                        // Writes sizeDelta, so with stretched anchors this sets the difference
                        // from the anchor span, not an absolute width.
                        t.sizeDelta = new Vector2(value, t.sizeDelta.y);
                        return t;
                }


                // Heightを設定する
                public static RectTransform SetHeight(this RectTransform t, float value) {
                        t.sizeDelta = new Vector2(t.sizeDelta.x, value);
                        return t;
                }

                // Widthを加算する
                public static RectTransform AddWidth(this RectTransform t, float value) {
                        // Adds to sizeDelta, which grows the real size by the same amount whether
                        // or not the anchors are stretched: 200 plus 50 gives 250 wide.
                        t.sizeDelta = new Vector2(t.sizeDelta.x + value, t.sizeDelta.y);
                        return t;
                }

                // Heightを加算する
                public static RectTransform AddHeight(this RectTransform t, float value) {
                        t.sizeDelta = new Vector2(t.sizeDelta.x, t.sizeDelta.y + value);
                        return t;
                }

                #endregion

                #region Graphic

                // 色Rを設定する
                public static Graphic SetColorR(this Graphic g, float colorR) {
                        // Color channels are floats, normally 0 to 1, not 0 to 255; passing 255
                        // gives a value far above full intensity.
                        g.color = new Color(colorR, g.color.g, g.color.b, g.color.a);
                        return g;
                }

                // 色Gを設定する
                public static Graphic SetColorG(this Graphic g, float colorG) {
                        g.color = new Color(g.color.r, colorG, g.color.b, g.color.a);
                        return g;
                }

                // 色Bを設定する
                public static Graphic SetColorB(this Graphic g, float colorB) {
                        g.color = new Color(g.color.r, g.color.g, colorB, g.color.a);
                        return g;
                }

                // 色Aを設定する
                public static Graphic SetColorA(this Graphic g, float colorA) {
                        // Alpha 0 hides the graphic, but it still takes part in raycasts when
                        // raycastTarget is set.
                        g.color = new Color(g.color.r, g.color.g, g.color.b, colorA);
                        return g;
                }

                #endregion

                #region Shadow


                // 色Rを設定する
                public static Shadow SetEffectColorR(this Shadow g, float colorR) {
                        // effectColor is the color of the shadow itself, separate from the
                        // Graphic's color. Outline derives from Shadow, so these setters also work
                        // on outlines.
                        g.effectColor = new Color(colorR, g.effectColor.g, g.effectColor.b, g.effectColor.a);
                        return g;
                }

                // 色Gを設定する
                public static Shadow SetEffectColorG(this Shadow g, float colorG) {
                        g.effectColor = new Color(g.effectColor.r, colorG, g.effectColor.b, g.effectColor.a);
                        return g;
                }

                // 色Bを設定する
                public static Shadow SetEffectColorB(this Shadow g, float colorB) {
                        g.effectColor = new Color(g.effectColor.r, g.effectColor.g, colorB, g.effectColor.a);
                        return g;
                }

                // 色Aを設定する
                public static Shadow SetEffectColorA(this Shadow g, float colorA) {
                        // The shadow's alpha is independent of the graphic's alpha, so fading a
                        // graphic with SetColorA leaves its shadow visible unless this is set too.
                        g.effectColor = new Color(g.effectColor.r, g.effectColor.g, g.effectColor.b, colorA);
                        return g;
                }

                #endregion

                #region SpriteRenderer

                // 色Rを設定する
                public static SpriteRenderer SetColorR(this SpriteRenderer g, float colorR) {
                        // Same names as the Graphic setters; the compiler picks the overload from
                        // the receiver's type, and a SpriteRenderer is not a Graphic.
                        g.color = new Color(colorR, g.color.g, g.color.b, g.color.a);
                        return g;
                }

                // 色Gを設定する
                public static SpriteRenderer SetColorG(this SpriteRenderer g, float colorG) {
                        g.color = new Color(g.color.r, colorG, g.color.b, g.color.a);
                        return g;
                }

                // 色Bを設定する
                public static SpriteRenderer SetColorB(this SpriteRenderer g, float colorB) {
                        g.color = new Color(g.color.r, g.color.g, colorB, g.color.a);
                        return g;
                }

                // 色Aを設定する
                public static SpriteRenderer SetColorA(this SpriteRenderer g, float colorA) {
                        // Only the SpriteRenderer tint's alpha changes; the sprite's own texture
                        // alpha is multiplied by this value.
                        g.color = new Color(g.color.r, g.color.g, g.color.b, colorA);
                        return g;
                }
                #endregion



        }
}
