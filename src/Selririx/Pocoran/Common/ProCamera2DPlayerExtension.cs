/*
 * Makes ProCamera2D follow a player target after a short delay following each press.
 * ApplyInfluence starts a coroutine that waits dragWaitForSeconds, then calls Move unless Stop ran
 * in between. Move enables the camera only while the supplied func returns true, and otherwise
 * stops it. Every Stop publishes the current target through OnStopCameraAsObservable.
 */
using System;
using System.Collections;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using UniRx;

namespace Selririx.Pocoran.Common {

  public class ProCamera2DPlayerExtension : BasePC2D {

    public CameraTarget cameraTarget;

    public Func<bool> func;

    private bool isCancelDragInfluence;

    public float dragWaitForSeconds = 0.21f;

    public readonly Subject<CameraTarget> OnStopCameraAsObservable = new Subject<CameraTarget>();

    public void SetTarget(Transform targetTransform, Func<bool> func, float targetInfluenceH=1.0f, float targetInfluenceV=1.0f) {
      // The transform-based overload fixes the target offset at (0, 2) and passes the influences
      // through unchanged.
      CameraTarget target = new CameraTarget() {
        TargetTransform = targetTransform,
        TargetInfluenceH = targetInfluenceH,
        TargetInfluenceV = targetInfluenceV,
        TargetOffset = new Vector2(0,2)
      };

      SetTarget(target, func);
    }

    //# 情報登録
    public void SetTarget(CameraTarget cameraTarget, Func<bool> func) {
      // カメラ用
      this.cameraTarget = cameraTarget;
      // 移動用
      this.func = func;

      SetProCamera2DTarget(cameraTarget);
    }

    public void ApplyInfluence() {

      if (Input.GetMouseButtonDown(0)) {
        // Each press clears the cancel flag before starting a new wait.
        isCancelDragInfluence = false;

        StartCoroutine(DragInfluence());
      }
    }

    private IEnumerator DragInfluence() {
      yield return new WaitForSeconds(dragWaitForSeconds);

      if (!isCancelDragInfluence) {
        Move();
      }

      yield return null;
    }

    public void Stop() {
      isCancelDragInfluence = true;

      if (ProCamera2D.Enabled) {
        ProCamera2D.Enabled = false;
      }

      // The target is published on every call, even when the camera was already disabled.
      OnStopCameraAsObservable.OnNext(cameraTarget);
    }

    public void Move() {

      if (func != null && func()) {
        ProCamera2D.Enabled = true;
      } else {
        Stop();
      }
    }

    private void SetProCamera2DTarget(CameraTarget target) {
      // 対象をカメラにセット
      ProCamera2D.CameraTargets.Add(target);
    }


  }
}
