/*
 * Holds one model room definition, a list of UserRoom records at url. It loads the list from the
 * local cache when VersionUtil confirms that the stored version matches version. Otherwise it
 * downloads the list, writes the cache and saves the version. Both paths rebuild itemIds with each
 * item id once, and ContainsItemid returns false until loading has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UniRx;
using UnityEngine;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Util;
using JsonFx.Json;

namespace Selririx.Pocoran.Model
{
    [System.Serializable]
    public class GachaModelRoom
    {
        /// <summary>モデル部屋定義のURL</summary>
        public string url;

        /// <summary>モデル部屋定義のバージョン</summary>
        public int version;

        /// <summary>
        /// Null until loaded; together with a passing version check it marks the room as
        /// initialized.
        /// </summary>
        private List<Selririx.Pocoran.Models.UserRoom> infos = null;
        /// <summary>
        /// Temporary GameObject that owns the download subscription; destroying it disposes the
        /// subscription through AddTo.
        /// </summary>
        private GameObject loading = null;

        // モデル部屋定義のカタログ（ItemIDのリスト）
        private List<Int64> itemIds = new List<Int64>();

        /// <summary>初期化されているか</summary>
        public Boolean IsInit()
        {
            return infos != null && VersionCheck();
        }

        /// <summary>ファイルのパス</summary>
        public string FileName
        {
            get
            {
                // Last path segment of url, used as the cache file name.
                return Path.GetFileName(url);
            }
        }

        /// <summary>バージョンチェック</summary>
        public Boolean VersionCheck()
        {
            string path = PersistenceUtility.GetAbsoluteCachePath() + "/" + FileName;
            return VersionUtil.Check(path, version);
        }

        /// <summary>モデル部屋定義</summary>
        public List<Selririx.Pocoran.Models.UserRoom> ModelRoom
        {
            get { return infos; }
        }

        /// <summary>モデル部屋定義のカタログ（ItemIDのリスト）</summary>
        public List<Int64> RoomItemIds
        {
            get { return itemIds; }
        }

        /// <summary>指定したアイテムモデルが、モデル部屋定義に含まれるか</summary>
        public Boolean ContainsItemid(Int64 itemId) {
            if (!IsInit()) {
                return false;
            }

            return RoomItemIds.Contains(itemId);
        }

        /// <summary>初期化</summary>
        public void Init(Action<System.Exception> onError)
        {
            if (IsInit())
            {
                return;
            }

            // A download still in flight is cancelled by destroying its holder, so repeated Init
            // calls leave only one request.
            if (loading != null)
            {
                GameObject.Destroy(loading);
            }

            // A matching cached version skips the network and reads the cache synchronously.
            if (VersionCheck())
            {
                string path = PersistenceUtility.GetAbsoluteCachePath() + "/" + FileName;
                infos = PersistenceUtility.ESRead<Selririx.Pocoran.Models.UserRoom[]>(path, false).ToList();

                // itemIdリストを作る
                itemIds.Clear();
                foreach (var info in infos)
                {
                    itemIds.AddIfNotExists(info.itemId);
                }
            }
            else
            {
                loading = new GameObject("Loading:" + FileName);
                // Asynchronous: infos and itemIds stay unchanged until the response arrives, so
                // IsInit stays false in the meantime.
                ObservableWWW.GetWWW(url, APIManager.CreateCommonHeader())
                    .Subscribe(
                        (www) =>
                        {
                            string path = PersistenceUtility.GetAbsoluteCachePath() + "/" + FileName;

                            infos = JsonFx.Json.JsonReader.Deserialize<Selririx.Pocoran.Models.UserRoom[]>(www.text).ToList();
                            // The version is saved only after this write, so it is recorded only
                            // once the data is on disk.
                            PersistenceUtility.ESWrite<List<Selririx.Pocoran.Models.UserRoom>>(infos, path, false);

                            VersionUtil.Save(path, version);

                            // itemIdリストを作る
                            itemIds.Clear();
                            foreach (var info in infos)
                            {
                                itemIds.AddIfNotExists(info.itemId);
                            }

                            GameObject.Destroy(loading);
                        },
                        (error) =>
                        {
                            // On failure nothing is cached and infos keeps its previous value; the
                            // caller learns of it through onError.
                            GameObject.Destroy(loading);
                            onError(error);
                        })
                    .AddTo(loading);
            }
        }
    }
}
