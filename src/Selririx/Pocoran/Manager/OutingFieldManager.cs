/*
 * Keeps the current field id and a lookup of field objects keyed by id, filled from
 * ServerMasterManager when Initialize runs. GetFieldObject reads that lookup, so it yields null
 * for every id until Initialize has run. The tap subject is static, so every instance of this
 * class shares one tap stream.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Manager
{
    /// <summary>外出冒険情報を管理するマネージャ</summary>
    public class OutingFieldManager : SingletonMonoBehaviour<OutingFieldManager>
    {
        /// <summary>散歩場所ごとの食事個数情報マップ</summary>
        Dictionary<long, FieldObject> dataMap = new Dictionary<long, FieldObject>();

        /// <summary>タップ通知</summary>
        static Subject<TaskObjectBaseController> onTapObject = new Subject<TaskObjectBaseController>();

        /// <summary> 保持している散歩場所情報</summary>
        Dictionary<long, FieldObject> fieldObjectMap = new Dictionary<long, FieldObject>();

        /// <summary>
        /// 現在のフィールド
        /// </summary>
        public long FieldId
        {
            get;
            private set;
        }

        /// <summary>
        /// PlaceController をタップした時のイベント
        /// </summary>
        public IObservable<TaskObjectBaseController> OnTapObjectAsObservable
        {
            // AsObservable hands out a view that subscribers can listen to but cannot push events
            // into.
            get { return onTapObject.AsObservable(); }
        }
        public Selririx.Pocoran.Controller.OutingFoodController foodPrefab;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="fieldId">Field identifier.</param>
        public void Initialize(long fieldId)
        {
            FieldId = fieldId;

            // 散歩場所情報を保持
            ServerMasterManager.Instance.GetFieldObject().ForEach(x => { this.fieldObjectMap[x.id] = x; });
        }

        /// <summary>
        /// 散歩場所情報の取得.
        /// </summary>
        /// <param name="id">Identifier.</param>
        public FieldObject GetFieldObject(long id)
        {
            // An id that is not in the map gives null rather than an exception, so callers must
            // check the result.
            return this.fieldObjectMap.ContainsKey( id ) ? this.fieldObjectMap[id] : null;
        }
    }
}
