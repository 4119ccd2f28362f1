/*
 * Animates an integer count toward a target and reports each new whole value to a callback. A
 * per-frame stream moves a float current toward target at speed units per second and floors it.
 * Only changed values pass on, and each one also updates currentValue. SetTarget and AddTarget
 * raise speed so that a move takes at most limitTime, and Refresh jumps straight to a value.
 */
using System;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using Selririx.Framework;

namespace Selririx.Pocoran.Controllers.Common
{
  public class CountUp : CustomMonoBehaviour
  {
    /// <summary>
    /// 変動値を受け取るCallback.
    /// </summary>
    private Action<int> onValueChanged;

    /// <summary>
    /// 目標値.
    /// </summary>
    private int target;

    /// <summary>
    /// 現在値.
    /// </summary>
    private float current;

    /// <summary>
    /// Last reported whole value; the per-frame stream runs only while it differs from target.
    /// </summary>
    private int currentValue;

    public float speed = 1000f;
    public float limitTime = 1f;

    private void Awake()
    {
      this.UpdateAsObservable().Where( _ => currentValue != target )
          .Select( _ => ChangeCurrent() )
          .DistinctUntilChanged()
          .Subscribe( OnValueChanged )
          .AddTo( this );
    }

    /// <summary>
    /// 初期化.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="onValueChanged"></param>
    public void Init( int value, Action<int> onValueChanged )
    {
      this.onValueChanged = onValueChanged;
      this.target = value;
      this.current = value;
      this.currentValue = value;
      float moveTime = Mathf.Abs( currentValue - target ) / this.speed;
      if ( this.limitTime > 0 && moveTime > this.limitTime )
      {
        this.speed = Mathf.Abs( currentValue - target ) / this.limitTime;
      }
    }

    /// <summary>
    /// 目標値のセット.
    /// </summary>
    /// <param name="value"></param>
    public void SetTarget( int value )
    {
      this.target = value;
      float moveTime = Mathf.Abs( currentValue - target ) / this.speed;
      // Example: currentValue 0, target 5000, speed 1000 and limitTime 1 give moveTime 5, so speed
      // becomes 5000 and the count arrives in about one second; the raised speed is kept for later
      // moves.
      if ( this.limitTime > 0 && moveTime > this.limitTime )
      {
        this.speed = Mathf.Abs( currentValue - target ) / this.limitTime;
      }
    }

    /// <summary>
    /// 目標値に加算
    /// </summary>
    /// <param name="value"></param>
    public void AddTarget( int value )
    {
      this.target += value;
      float moveTime = Mathf.Abs( currentValue - target ) / this.speed;
      if ( this.limitTime > 0 && moveTime > this.limitTime )
      {
        this.speed = Mathf.Abs( currentValue - target ) / this.limitTime;
      }
    }

    /// <summary>
    /// 目標値を現在値にコピーする
    /// </summary>
    public void Refresh( int value )
    {
      // Setting target, current and currentValue together stops the stream, and the value is
      // reported at once even if it is unchanged.
      target = value;
      current = value;
      OnValueChanged( value );
    }

    /// <summary>
    /// 変更用
    /// </summary>
    /// <param name="value"></param>
    private void OnValueChanged( int value )
    {
      currentValue = value;
      if ( onValueChanged != null )
      {
        onValueChanged( value );
      }
    }


    private int ChangeCurrent()
    {
      if ( this.currentValue == this.target )
      {
        return this.currentValue;
      }

      if ( this.currentValue < this.target )
      {
        this.current += this.speed * UnityEngine.Time.deltaTime;
        this.current = UnityEngine.Mathf.Min( this.target, this.current );
      }
      else
      {
        this.current -= this.speed * UnityEngine.Time.deltaTime;
        this.current = UnityEngine.Mathf.Max( this.target, this.current );
      }
      // The Min/Max clamp lets an upward count land exactly on target, e.g. 4999.7 floors to 4999
      // until the clamp gives 5000 on a later frame.
      return UnityEngine.Mathf.FloorToInt( this.current );
    }
  }
}
