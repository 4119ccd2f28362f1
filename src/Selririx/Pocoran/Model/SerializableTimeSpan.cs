/*
 * Inspector-editable time of day. The Range attributes bound only the inspector sliders, and
 * GetValue builds a TimeSpan from the three fields.
 */
namespace Selririx.Pocoran.Model
{
  using System;
  using UnityEngine;

  /// <summary>
  /// インスペクタで設定できる時刻 (時・分・秒)
  /// </summary>
  [Serializable]
  public class SerializableTimeSpan
  {
    [SerializeField, Range(0, 23)]
    private int hours;
    [SerializeField, Range(0, 59)]
    private int minutes;
    [SerializeField, Range(0, 59)]
    private int seconds;

    public TimeSpan GetValue()
    {
      return new TimeSpan(hours, minutes, seconds);
    }
  }
}
