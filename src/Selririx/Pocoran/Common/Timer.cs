/*
 * Frame-driven timer. Each Update adds Time.deltaTime to a running total checked against LimitTime
 * and to a span counter checked against CheckSpanTime, and fires the matching delegate. Update
 * returns true only when the limit delegate fires.
 */
using System;
using UnityEngine;

namespace Selririx.Pocoran.Common {

  public class Timer {

    public float CurrentTime { get; private set; }

    public float CurrentTotalTime { get; private set; }

    public float RemainingTime {
      get { return CheckSpanTime - CurrentTime; }
      private set {
      }
    }

    public float CheckSpanTime { get; set; }

    public float LimitTime { get; set; }

    private bool isEnable = true;

    public bool IsEnable {
      get { return isEnable; }
      set {
        isEnable = value;
        // Disabling clears only the span counter; the total time toward LimitTime is kept.
        if (!value) {
          CurrentTime = 0;
        }
      }
    }

    public Action FireCheckDelegate;
    public Action FireLimitDelegate;

    public bool Update() {

      if (!IsEnable) {
        return false;
      }

      CurrentTotalTime += Time.deltaTime;

      // The limit applies only when FireLimitDelegate is set; without it, the total keeps growing.
      // On a frame where the limit fires, the span counter is not advanced.
      if (CurrentTotalTime >= LimitTime) {
        if (FireLimitDelegate != null) {
          FireLimitDelegate();
          CurrentTime = 0;
          CurrentTotalTime = 0;
          return true;
        }
      }

      CurrentTime += Time.deltaTime;

      if (CurrentTime >= CheckSpanTime) {
        // Any overshoot is dropped. With CheckSpanTime at 1 and 0.4-second frames, the counter
        // reaches 1.2, fires, and restarts at 0.
        CurrentTime = 0;
        if (FireCheckDelegate != null) {
          FireCheckDelegate();
          return false;
        }
      }

      return false;
    }
  }
}
