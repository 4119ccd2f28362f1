/*
 * Keeps a list of targets that appear by chance and, once a minute from Start, rolls a random
 * number for each target that can appear and is not already showing, then calls Appear when the
 * roll falls within that target's chance. Add makes a target that is currently showing disappear
 * before it is registered, and Remove drops every matching entry. The minute timer is tied to the
 * manager's GameObject, so it stops when that object is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Managers;
using Selririx.Framework;

namespace Selririx.Pocoran.Manager
{
  using UniRx;

  /// <summary>
  /// AppearanceSwitchableWithChanceの出現タイミングを管理するクラス
  /// </summary>
  public class AppearanceChanceManager : SingletonMonoBehaviour<AppearanceChanceManager>
  {
    /// <summary>
    /// 出現抽選対象クラスリスト
    /// </summary>
    private List<IAppearanceSwitchableWithChance> appearanceSwitchableList = new List<IAppearanceSwitchableWithChance>();
    
    /// <summary>
    /// AppearanceSwitchableWithChanceの追加
    /// </summary>
    public static void Add(IAppearanceSwitchableWithChance switchable)
    {
      // A target that is already showing is hidden on registration, so afterwards it only comes
      // back through the lottery.
      if (switchable.IsDuringAppearance.Value) switchable.Disappear();
      Instance.appearanceSwitchableList.Add(switchable);
    }
    
    /// <summary>
    /// AppearanceSwitchableWithChanceの削除
    /// </summary>
    public static void Remove(IAppearanceSwitchableWithChance removeSwitchable)
    {
      var list = Instance.appearanceSwitchableList;
      // Walking backwards keeps the remaining indices valid while removing, and every occurrence
      // of the reference is dropped, so a target added twice is fully removed.
      for (int i = list.Count - 1; i >= 0; i--)
      {
        if (list[i] == removeSwitchable)
        {
          list.RemoveAt(i);
        }
      }
    }
    
    private void Start()
    {
      // One Random is created here and passed in as subscription state with the list, so each tick
      // keeps using the same generator.
      var r = new System.Random();
      Observable
      .Interval(TimeSpan.FromMinutes(1))
      .SubscribeWithState2(r, appearanceSwitchableList, (_, rr, list) =>
      {
        for (int i = 0; i < list.Count; i++)
        {
          var switchable = list[i]; //出現抽選を行う対象

          if (switchable.CanAppear == false) continue; //出現対象ではない
          if (switchable.IsDuringAppearance.Value == true) continue; //出現中
          // NextDouble returns a value in [0, 1), so a chance of 0.3 passes on rolls up to 0.3,
          // about 30% per minute; a chance of 1 or more always passes.
          if (rr.NextDouble() > switchable.ChanceToAppear) continue; //出現確率外
          
          // ここに来た時点でこのクラスの出現抽選対象になっているので、出現させてしまう
          switchable.Appear();
        }
      })
      .AddTo(this.gameObject); // 破棄と同時にリソース開放
    }
  }
}
