/*
 * Lets ProCamera2D follow a single focus target. SetTarget adds the target to the camera's
 * targets, and a mouse press in ApplyInfluence re-enables following with 0.3 smoothness on both
 * axes. Stop disables the camera, and Reset stops it and then removes the target by its transform.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using UniRx;

namespace Selririx.Pocoran.Common {
  public class ProCamera2DFocusExtension : BasePC2D {
    public CameraTarget cameraTarget;

    public bool isFocus;

    public void SetTarget(CameraTarget target) {
      cameraTarget = target;

      ProCamera2D.CameraTargets.Add(cameraTarget);

      isFocus = true;
    }

    public void ApplyInfluence() {
      if (Input.GetMouseButtonDown(0)) {
        Move();
      }
    }

    public void Reset() {
      isFocus = false;

      Stop();

      if (cameraTarget != null && cameraTarget.TargetTransform != null) {
        ProCamera2D.RemoveCameraTarget(cameraTarget.TargetTransform);
      }
      cameraTarget = null;
    }

    public void Stop() {
      ProCamera2D.Enabled = false;
    }

    public void Move() {
      SetCameraSetting();
      ProCamera2D.Enabled = true;
    }

    void SetCameraSetting() {
      ProCamera2D.HorizontalFollowSmoothness = 0.3f;
      ProCamera2D.VerticalFollowSmoothness = 0.3f;
    }

  }
}
