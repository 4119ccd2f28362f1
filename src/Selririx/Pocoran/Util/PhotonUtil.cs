/*
 * Collects helpers around Photon (PUN) networking: registering the ParticipationInfo wire type,
 * moving to the field scene with a remembered field id, building and raising custom instantiation
 * and custom events, and turning incoming events and master-client changes into UniRx observables.
 * Senders and receivers share one byte-keyed Hashtable layout built by GetCommonHashtable: key 0
 * holds the view ID, key 1 an optional level prefix and key 2 the server time. Custom event
 * payloads start at key 3, while instantiation payloads start at key 4 because key 3 repeats the
 * view ID. RegisterCustomType has to run before any ParticipationInfo crosses the network. The
 * master-client helpers re-subscribe on each master switch, so the client that holds the master
 * role does the watching.
 */
using System;
using ExitGames.Client.Photon;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using System.Collections.Generic;
using System.IO;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace Selririx.Pocoran.Util
{
    /// <summary>
    /// PhotonUtil 拡張メソッド郡
    /// </summary>
    public static class PhotonUtil
    {
        /// <summary>
        /// カスタムイベントのイベントコード
        /// </summary>
        private const byte CustomEventCode = 7;
        /// <summary>
        /// インスタンス生成イベントのイベントコード
        /// </summary>
        private const byte InstantiationEventCode = 212;

        /// <summary>
        /// File name under the absolute cache path where the last field id is stored as text;
        /// LoadLevel(Field) writes it and the parameterless LoadLevel reads it back.
        /// </summary>
        public static readonly string FieldIdSavePath = "fieldId";
        public static readonly string RoomCustomKey = "fieldId";
        /// <summary>
        /// Dictionary keys for the scene parameters built by PackSceneParameter and handed to the
        /// field scene on load.
        /// </summary>
        public static readonly string FieldId = "FieldId";
        public static readonly string RoomId = "RoomId";

        /// <summary>
        /// カスタム型の参加情報をフォトンネットワークに登録
        /// </summary>
        public static void RegisterCustomType()
        {
            // Binds ParticipationInfo to custom type code 90 with the stream-based serializer pair
            // below; every peer has to register the same code with the same byte layout, or the
            // value cannot be read on the other side.
            PhotonPeer.RegisterType(typeof(ParticipationInfo), 90, SerializeParticipationInfo, DeserializeParticipationInfo);
        }

        /// <summary>
        /// フィールドが選択されている前提の遷移先フィーをル番号を指定して遷移する(フィールド選択シーンへも遷移可能)
        /// </summary>
        public static void LoadLevel()
        {
            // Resolves a field id (saved id first, otherwise the first master field) and delegates
            // to LoadLevel(long); a missing or empty field list stops here with only a log.
            List<Field> fields = ServerMasterManager.Instance.GetField();
            if (fields == null || fields.Count == 0) { Debug.LogError("Fields Count Zero"); return; }
            //最初のフィールドIDで初期化を行う
            long fieldId = fields[0].id;

            // Same path that LoadLevel(Field) writes, so the last field entered is resumed on the
            // next call.
            string path = PersistenceUtility.GetAbsoluteCachePath() + "/" + FieldIdSavePath;
            // A null result means nothing has been saved yet, in which case the first field's id
            // stays in use.
            string saveFieldId = PersistenceUtility.ESRead<string>(path, false);
            if (saveFieldId != null)
            {
                // The value was written with long.ToString, so a saved 12 comes back as "12" and
                // parses to 12; text that is not a number makes long.Parse throw FormatException.
                // A saved id missing from the current field list is not replaced here, so
                // LoadLevel(long) logs and returns.
                fieldId = long.Parse(saveFieldId);
            }
            //指定したフィールドへ遷移
            LoadLevel(fieldId);
        }

        /// <summary>
        /// フィールドが選択されている前提の遷移先フィーをル番号を指定して遷移する(フィールド選択シーンへも遷移可能)
        /// </summary>
        /// <param name="fieldId"> 遷移先フィールドの番号 </param>
        public static void LoadLevel(long fieldId, string roomId = null)
        {
            // Only null is rejected here; an empty list passes and falls through to the not-found
            // log below because Find returns null.
            List<Field> fields = ServerMasterManager.Instance.GetField();
            if (fields == null) { Debug.LogError("Fields Count Zero"); return; }
            //フィールド番号に一致するフィールドを検索
            Field field = fields.Find(x => x.id == fieldId);

            // Find returns the first field with a matching id, so with duplicate ids the earlier
            // one wins.
            if (field == null) { Debug.LogError("FieldData Not Found Exception:" + fieldId + " is not found!!"); return; }
            //指定したフィールドへ遷移
            LoadLevel(field, roomId);
        }

        /// <summary>
        /// パラメータの作成メソッド
        /// </summary>
        /// <param name="field"></param>
        /// <param name="roomId"></param>
        /// <returns></returns>
        public static Dictionary<string, object> PackSceneParameter(Field field, string roomId = null)
        {
            // The field id is always present; the room id key is added only when one is given, so
            // the receiving scene has to treat a missing RoomId as "no room chosen".
            Dictionary<string, object> sceneParam = new Dictionary<string, object>();
            sceneParam.Add(FieldId, field.id);
            if (roomId != null)
                sceneParam.Add(RoomId, roomId);

            return sceneParam;
        }

        /// <summary>
        /// 指定したフィールドへ遷移
        /// </summary>
        /// <param name="field"></param>
        public static void LoadLevel(Field field, string roomId = null)
        {
            // Leaves any current Photon session before the scene change; the field scene is
            // expected to connect again on its own.
            if (PhotonNetwork.connected)
            {
                PhotonNetwork.Disconnect();
            }
            NetworkingPeer peer = PhotonNetwork.networkingPeer;


            // Parameters are built before the network is paused; they depend only on the field and
            // room id, not on connection state.
            Dictionary<string, object> sceneParam = PackSceneParameter(field, roomId);
            //遷移先のシーンの設定
            PhotonNetwork.isMessageQueueRunning = false;
            peer.loadingLevelAndPausedNetwork = true;

            // Persists the target field id before loading, so a later parameterless LoadLevel
            // returns to this field.
            string path = PersistenceUtility.GetAbsoluteCachePath() + "/" + FieldIdSavePath;
            PersistenceUtility.ESWrite(field.id.ToString(), path, false);

            //フィールドシーンに遷移
            SceneManager sceneManager = ApplicationMonoBehaviour<SceneManager>.Instance;
            // Loads the "field" scene with no transition animation; the last argument gets a
            // progress value and returns true once it is above 0.89, and SceneManager decides what
            // that condition drives.
            sceneManager.Load("field", sceneParam, SceneManager.SceneAnimation.None, p => p > 0.89f);
        }

        /// <summary>
        /// プレイヤー人数の取得
        /// </summary>
        /// <returns>プレイヤー人数</returns>
        public static int GetPlayerCount()
        {
            // Counts the entries of PhotonNetwork.playerList, which includes the local player.
            return PhotonNetwork.playerList.Length;
        }

        /// <summary>
        /// プレイヤー存在チェック
        /// </summary>
        /// <param name="photonPlayer">接続プレイヤー</param>
        /// <returns>存在しているか？</returns>
        public static bool IsExistPlayer(PhotonPlayer photonPlayer)
        {
            // Checks by actor ID only; a null player throws NullReferenceException when ID is
            // read.
            return IsExistPlayer(photonPlayer.ID);
        }

        /// <summary>
        /// プレイヤー存在チェック
        /// </summary>
        /// <param name="id">接続プレイヤーのID</param>
        /// <returns>存在しているか？</returns>
        public static bool IsExistPlayer(int id)
        {
            // Looks the ID up in the peer's actor dictionary, the same table
            // DeserializeParticipationInfo uses to turn an actor ID back into a PhotonPlayer.
            return PhotonNetwork.networkingPeer.mActors.ContainsKey(id);
        }

        /// <summary>
        /// PUN インスタンス生成処理（カスタム）
        /// </summary>
        /// <param name="param">送信する任意の値</param>
        /// <returns>送信済みHashtable</returns>
        public static Hashtable SendCustomSceneInstantiate(params object[] param)
        {
            // Takes a scene-owned view ID instead of a player-owned one; otherwise this matches
            // SendCustomInstantiate.
            int viewId = PhotonNetwork.AllocateSceneViewID();
            Hashtable commonHashtable = GetCommonHashtable(viewId);
            // InstatiateType 2～2
            commonHashtable[(byte)3] = viewId;
            for (int i = 0; i < param.Length; i++)
            {
                // Keys are cast to byte, so the layout holds only while there are at most 252
                // values; beyond that the key wraps around to 0.
                commonHashtable[(byte)(i + 4)] = param[i];
            }
            // Passes true so the event goes into the global room cache.
            return SendInstantiateEvent(commonHashtable, true);
        }

        /// <summary>
        /// PUN インスタンス生成処理（カスタム）
        /// </summary>
        /// <param name="param">送信する任意の値</param>
        /// <returns>送信済みHashtable</returns>
        public static Hashtable SendCustomInstantiate(params object[] param)
        {
            // Allocates a view ID owned by the local player; the Hashtable layout is the same as
            // in SendCustomSceneInstantiate.
            int viewId = PhotonNetwork.AllocateViewID();
            Hashtable commonHashtable = GetCommonHashtable(viewId);
            // InstatiateType 2～2
            commonHashtable[(byte)3] = viewId;
            for (int i = 0; i < param.Length; i++)
            {
                commonHashtable[(byte)(i + 4)] = param[i];
            }
            return SendInstantiateEvent(commonHashtable, true);
        }

        /// <summary>
        /// カスタムイベント送信（受信グループ指定）
        /// </summary>
        /// <param name="viewId">ビューID</param>
        /// <param name="param">送信する任意の値</param>
        /// <returns>送信済みHashtable</returns>
        public static Hashtable SendCustomEvent(int viewId, ReceiverGroup receiver, EventCaching cachingOption, params object[] param)
        {
            // Unlike the instantiation helpers, values begin right after the common keys: the
            // first value goes to key 3, which is exactly where OnRecievedCustomEventAsObservable
            // reads its first typed value.
            Hashtable commonHashtable = GetCommonHashtable(viewId);
            for (int i = 0; i < param.Length; i++)
            {
                commonHashtable[(byte)(i + 3)] = param[i];
            }
            // Raises event code 7 reliably to the chosen receiver group with the given caching;
            // the returned Hashtable is the same instance that was sent.
            PhotonNetwork.networkingPeer.OpRaiseEvent(CustomEventCode, commonHashtable, true, new RaiseEventOptions() { Receivers = receiver, CachingOption = cachingOption });
            return commonHashtable;
        }

        /// <summary>
        /// カスタムイベント送信（単体ユーザ指定）
        /// </summary>
        /// <param name="viewId">ビューID</param>
        /// <param name="targetActors">送信先ユーザ</param>
        /// <param name="param">送信する任意の値</param>
        /// <returns>送信済みHashtable</returns>
        public static Hashtable SendCustomEvent(int viewId, int[] targetActors, EventCaching cachingOption, params object[] param)
        {
            // Same layout as the receiver-group overload: view ID at key 0 and the first value at
            // key 3.
            Hashtable commonHashtable = GetCommonHashtable(viewId);
            for (int i = 0; i < param.Length; i++)
            {
                commonHashtable[(byte)(i + 3)] = param[i];
            }
            // Addresses the listed actor numbers through TargetActors instead of a receiver group;
            // the caching option is passed through unchanged.
            PhotonNetwork.networkingPeer.OpRaiseEvent(CustomEventCode, commonHashtable, true, new RaiseEventOptions() { TargetActors = targetActors, CachingOption = cachingOption });
            return commonHashtable;
        }

        /// <summary>
        /// 共通HashTableの取得
        /// コードについては、シリアライズ番号（Unknown部分は不明）
        /// </summary>
        /// <param name="viewId">ビューID</param>
        /// <returns>共通HashTable</returns>
        public static Hashtable GetCommonHashtable(int viewId)
        {
            // Fills the header shared by every custom and instantiation event here; payload keys
            // are chosen by the callers so they do not collide with keys 0 to 2.
            Hashtable commonHashtable = new Hashtable();

            commonHashtable[(byte)0] = viewId;
            NetworkingPeer peer = PhotonNetwork.networkingPeer;
            // The level prefix key is written only when the prefix is above zero, so receivers
            // have to treat a missing key 1 as no prefix; the value is narrowed to short.
            if (peer.currentLevelPrefix > 0)
            {
                commonHashtable[(byte)1] = (short)peer.currentLevelPrefix;
            }
            // Stamps the sending time from the Photon server clock in milliseconds, narrowed to
            // int.
            commonHashtable[(byte)2] = (int)peer.ServerTimeInMilliSeconds;

            return commonHashtable;
        }

        /// <summary>
        /// PhotonNetwork方針で送信
        /// </summary>
        /// <param name="instantiateEvent">送信情報</param>
        /// <returns>送信済み情報</returns>
        public static Hashtable SendInstantiateEvent(Hashtable instantiateEvent, bool isGlobalObject = false)
        {
            // Global caching keeps the instantiation in the room cache after the sender leaves;
            // the plain room cache ties it to the sender.
            RaiseEventOptions options = new RaiseEventOptions();
            options.CachingOption = isGlobalObject ? EventCaching.AddToRoomCacheGlobal : EventCaching.AddToRoomCache;

            // Raises the event under code 212 with reliable delivery, so late joiners replay it
            // from the cache like a normal PUN instantiation.
            PhotonNetwork.networkingPeer.OpRaiseEvent(InstantiationEventCode, instantiateEvent, true, options);
            return instantiateEvent;
        }

        /// <summary>
        /// PUN方針のカスタムVector3
        /// </summary>
        /// <param name="customObject">置き換え対象</param>
        /// <returns>Custom型</returns>
        private static byte[] SerializeIsometricPosition(object customObject)
        {
            // The casts require the boxed object to be an IsometricPosition; any other type throws
            // InvalidCastException.
            IsometricPosition vo = (IsometricPosition)customObject;
            // Sized for three 4-byte components written one after another as x, y, z.
            byte[] bytes = new byte[3 * 4];
            int index = 0;
            // Each Serialize call writes at index and moves index forward, so the write order here
            // must match the read order in DeserializeIsometricPosition.
            Protocol.Serialize(vo.x, bytes, ref index);
            Protocol.Serialize(vo.y, bytes, ref index);
            Protocol.Serialize(vo.z, bytes, ref index);
            return bytes;
        }

        /// <summary>
        /// PUN方針のカスタムVector3からの変換
        /// </summary>
        /// <param name="bytes">置き換え対象</param>
        /// <returns>Custom型</returns>
        private static object DeserializeIsometricPosition(byte[] bytes)
        {
            IsometricPosition pos;
            // Starts from the default value so every field is assigned before the out reads
            // overwrite x, y and z in the same order they were written.
            pos = default(IsometricPosition);
            int index = 0;
            Protocol.Deserialize(out pos.x, bytes, ref index);
            Protocol.Deserialize(out pos.y, bytes, ref index);
            Protocol.Deserialize(out pos.z, bytes, ref index);
            return pos;
        }

        /// <summary>
        /// ActionPointの送信
        /// </summary>
        /// <param name="customObject">置き換え対象</param>
        /// <returns>置き換え対象からCustom型への変換</returns>
        private static byte[] SerializeActionPoint(object customObject, byte[] bytes, ref int index)
        {
            // Writes into a buffer the caller owns, starting at the caller's index and leaving
            // index just past the last value, so further values can follow; the returned array is
            // that same buffer.
            ActionPoint actionPoint = (ActionPoint)customObject;
            // Field order is the wire format: index, the join, end and action point components in
            // x, y, z order, and the sorting offset; DeserializeActionPoint reads in exactly this
            // sequence.
            Protocol.Serialize(actionPoint.index, bytes, ref index);
            Protocol.Serialize(actionPoint.joinPoint.x, bytes, ref index);
            Protocol.Serialize(actionPoint.joinPoint.y, bytes, ref index);
            Protocol.Serialize(actionPoint.joinPoint.z, bytes, ref index);
            Protocol.Serialize(actionPoint.endPoint.x, bytes, ref index);
            Protocol.Serialize(actionPoint.endPoint.y, bytes, ref index);
            Protocol.Serialize(actionPoint.endPoint.z, bytes, ref index);
            Protocol.Serialize(actionPoint.actionPoint.x, bytes, ref index);
            Protocol.Serialize(actionPoint.actionPoint.y, bytes, ref index);
            Protocol.Serialize(actionPoint.actionPoint.z, bytes, ref index);
            Protocol.Serialize(actionPoint.playerSortingOrderOffset, bytes, ref index);
            return bytes;
        }

        /// <summary>
        /// ActionPointの受信
        /// </summary>
        /// <param name="bytes">置き換え対象</param>
        /// <returns>Custom型から置き換え対象への変換</returns>
        private static object DeserializeActionPoint(byte[] bytes, ref int index)
        {
            // Reads in the same order SerializeActionPoint writes and leaves index just past the
            // sorting offset, where SerializeParticipationInfo put the player ID.
            ActionPoint actionPoint = new ActionPoint();
            Protocol.Deserialize(out actionPoint.index, bytes, ref index);
            Protocol.Deserialize(out actionPoint.joinPoint.x, bytes, ref index);
            Protocol.Deserialize(out actionPoint.joinPoint.y, bytes, ref index);
            Protocol.Deserialize(out actionPoint.joinPoint.z, bytes, ref index);
            Protocol.Deserialize(out actionPoint.endPoint.x, bytes, ref index);
            Protocol.Deserialize(out actionPoint.endPoint.y, bytes, ref index);
            Protocol.Deserialize(out actionPoint.endPoint.z, bytes, ref index);
            Protocol.Deserialize(out actionPoint.actionPoint.x, bytes, ref index);
            Protocol.Deserialize(out actionPoint.actionPoint.y, bytes, ref index);
            Protocol.Deserialize(out actionPoint.actionPoint.z, bytes, ref index);
            Protocol.Deserialize(out actionPoint.playerSortingOrderOffset, bytes, ref index);
            return actionPoint;
        }

        /// <summary>
        /// Spriteの送信
        /// </summary>
        /// <param name="customObject">置き換え対象</param>
        /// <returns>置き換え対象からCustom型への変換</returns>
        private static byte[] SerializeSprite(object customObject)
        {
            Sprite sprite = (Sprite)customObject;
            // The payload is the PNG encoding of the sprite's whole texture, so the texture has to
            // be readable for EncodeToPNG.
            return sprite.texture.EncodeToPNG();
        }

        /// <summary>
        /// Spriteからの変換
        /// </summary>
        /// <param name="bytes">置き換え対象</param>
        /// <returns>Custom型から置き換え対象への変換</returns>
        private static object DeserializeSprite(byte[] bytes)
        {
            // LoadImage fills the texture from the PNG bytes, resizing it to the image dimensions.
            Sprite sprite = new Sprite();
            sprite.texture.LoadImage(bytes);
            return sprite;
        }

        /// <summary>
        /// Texture2Dの送信
        /// </summary>
        /// <param name="customObject">置き換え対象</param>
        /// <returns>置き換え対象からCustom型への変換</returns>
        private static byte[] SerializeTexture2D(object customObject)
        {
            Texture2D texture2D = (Texture2D)customObject;
            // Sends the texture as PNG bytes; EncodeToPNG needs a readable texture.
            return texture2D.EncodeToPNG();
        }

        /// <summary>
        /// Texture2Dからの変換
        /// </summary>
        /// <param name="bytes">置き換え対象</param>
        /// <returns>Custom型から置き換え対象への変換</returns>
        private static object DeserializeTexture2D(byte[] bytes)
        {
            Texture2D texture2D = Texture2D.whiteTexture;
            // LoadImage decodes the PNG into the texture referenced above and returns it; the
            // image size comes from the PNG.
            texture2D.LoadImage(bytes);
            return texture2D;
        }

        /// <summary>
        /// 参加情報のバッファ
        /// 送信回数裏側で使い回しをするため、負荷軽減のために使用
        /// </summary>
        public static readonly byte[] memParticipationInfo = new byte[48];
        /// <summary>
        /// 参加情報の送信
        /// </summary>
        /// <param name="customObject">置き換え対象</param>
        /// <returns>置き換え対象からCustom型への変換</returns>
        private static short SerializeParticipationInfo(MemoryStream outStream, object customObject)
        {
            // Layout is the ActionPoint fields followed by the player's actor ID; only the actor
            // ID of the player goes on the wire, and the receiver maps it back to a PhotonPlayer.
            ParticipationInfo participationInfo = (ParticipationInfo)customObject;
            lock (memParticipationInfo)
            {
                // Index starts at zero on every call, so bytes left over from an earlier value are
                // never copied.
                int index = 0;
                SerializeActionPoint(participationInfo.actionPoint, memParticipationInfo, ref index);
                Protocol.Serialize(participationInfo.photonPlayer.ID, memParticipationInfo, ref index);
                // Copies only the bytes actually written and returns that count, which Photon
                // sends as the length the deserializer later receives.
                outStream.Write(memParticipationInfo, 0, index);
                return (short)index;
            }
        }

        /// <summary>
        /// 参加情報からの変換
        /// </summary>
        /// <param name="inStream">置き換え対象</param>
        /// <returns>Custom型から置き換え対象への変換</returns>
        private static object DeserializeParticipationInfo(MemoryStream inStream, short length)
        {
            // Returns null for a bad length, a short read, or an actor that is not known in the
            // room.
            ParticipationInfo participationInfo = new ParticipationInfo();
            int actorID;
            // A length outside 0..48 cannot fit the scratch buffer; for a positive length such as
            // 60, the stream position is still moved 60 bytes so the next value in the stream
            // starts where it should.
            if (length < 0 || length > memParticipationInfo.Length)
            {
                if (length > 0)
                {
                    inStream.Position += length;
                }
                return null;
            }
            lock (memParticipationInfo)
            {
                // A short read from the stream yields null instead of decoding a partly filled
                // buffer.
                if (inStream.Read(memParticipationInfo, 0, length) != length)
                {
                    return null;
                }
                int index = 0;
                // Reads the action point and then the actor ID at the running index, mirroring
                // SerializeParticipationInfo.
                participationInfo.actionPoint = (ActionPoint)DeserializeActionPoint(memParticipationInfo, ref index);
                Protocol.Deserialize(out actorID, memParticipationInfo, ref index);
            }
            // The actor ID is resolved against the players currently in the room; a sender whose
            // player has already left produces null.
            if (PhotonNetwork.networkingPeer.mActors.ContainsKey(actorID))
            {
                participationInfo.photonPlayer = PhotonNetwork.networkingPeer.mActors[actorID];
                return participationInfo;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// PUN インスタンス生成処理（カスタム）
        /// </summary>
        /// <param name="param">送信する任意の値</param>
        /// <returns>生成したHashtable</returns>
        public static Hashtable CreateCustomSceneInstantiateEvent(params object[] param)
        {
            // Builds the same Hashtable as SendCustomSceneInstantiate without raising it, so the
            // caller can change it before passing it to SendInstantiateEvent.
            int viewId = PhotonNetwork.AllocateSceneViewID();
            Hashtable commonHashtable = GetCommonHashtable(viewId);
            //　InstatiateType 2～2
            int currentParam = 3;
            commonHashtable[(byte)currentParam] = viewId;
            // The loop runs from 1, and value i-1 goes to key i+3: with three values, param[0]
            // lands on key 4 and param[2] on key 6, matching the Send variants.
            for (int i = 1; i <= param.Length; i++)
            {
                commonHashtable[(byte)(i + currentParam)] = param[i - 1];
            }
            return commonHashtable;
        }

        /// <summary>
        /// PUN インスタンス生成処理（カスタム）
        /// </summary>
        /// <param name="param">送信する任意の値</param>
        /// <returns>生成したHashtable</returns>
        public static Hashtable CreateCustomInstantiateEvent(params object[] param)
        {
            // Player-owned view ID version of CreateCustomSceneInstantiateEvent; it also returns
            // the Hashtable without sending it.
            int viewId = PhotonNetwork.AllocateViewID();
            Hashtable commonHashtable = GetCommonHashtable(viewId);
            int currentParam = 3;
            // InstatiateType 2～2
            commonHashtable[(byte)currentParam] = viewId;
            for (int i = 1; i <= param.Length; i++)
            {
                // The first value lands on key 4, after the repeated view ID at key 3.
                commonHashtable[(byte)(i + currentParam)] = param[i - 1];
            }
            return commonHashtable;
        }

        /// <summary>
        /// カスタムイベントを受けた場合に呼び出し
        /// </summary>
        /// <param name="viewId">フィルタリング対象のView</param>
        /// <returns>カスタムイベント開始監視</returns>
        public static System.IObservable<System.Tuple<Hashtable, int>> OnRecievedCustomEventAsObservable(int viewId)
        {
            // FromEvent adds a handler to PhotonNetwork.OnEventCall on subscribe and removes it on
            // dispose, so each subscription gets its own filtered callback.
            return Observable.FromEvent<PhotonNetwork.EventCallback, System.Tuple<Hashtable, int>>(
                h => new PhotonNetwork.EventCallback((byte eventCode, object content, int senderId) =>
                {
                    // Only code 7 events with the matching view ID at key 0 pass; the content is
                    // cast to Hashtable and key 0 to int, which assumes every code 7 event uses
                    // the SendCustomEvent layout.
                    if (eventCode == CustomEventCode)
                    {
                        Hashtable commonHashtable = (Hashtable)content;
                        int recievedViewId = (int)commonHashtable[(byte)0];
                        if (viewId == recievedViewId)
                        {
                            // Emits the whole Hashtable with the sender's actor number, leaving
                            // payload keys (3 onward) for the subscriber to read.
                            h(System.Tuple.Create(commonHashtable, senderId));
                        }
                    }
                }),
                h => PhotonNetwork.OnEventCall += h,
                h => PhotonNetwork.OnEventCall -= h
            );
        }

        /// <summary>
        /// カスタムイベントを受けた場合に呼び出し
        /// </summary>
        /// <typeparam name="T">通信クラス型</typeparam>
        /// <param name="viewId">フィルタリング対象のView</param>
        /// <returns>カスタムイベント開始監視</returns>
        public static System.IObservable<System.Tuple<T, int>> OnRecievedCustomEventAsObservable<T>(int viewId)
        {
            // Typed version of the filter above: it reads the first payload value from key 3,
            // where SendCustomEvent puts param[0].
            return Observable.FromEvent<PhotonNetwork.EventCallback, System.Tuple<T, int>>(
                h => new PhotonNetwork.EventCallback((byte eventCode, object content, int senderId) =>
                {
                    if (eventCode == CustomEventCode)
                    {
                        Hashtable commonHashtable = (Hashtable)content;
                        int recievedViewId = (int)commonHashtable[(byte)0];
                        if (viewId == recievedViewId)
                        {
                            object messageData = commonHashtable[(byte)3];
                            // The is check silently drops values of another type and null values,
                            // so a boxed int sent while T is long never emits.
                            if (messageData is T)
                            {
                                h(System.Tuple.Create((T)messageData, senderId));
                            }
                        }

                    }
                }),
                h => PhotonNetwork.OnEventCall += h,
                h => PhotonNetwork.OnEventCall -= h
            );
        }

        /// <summary>
        /// カスタムイベントを受けた場合に呼び出し(2引数)
        /// </summary>
        public static System.IObservable<System.Tuple<T1, T2, int>> OnRecievedCustomEventAsObservable<T1, T2>(int viewId)
        {
            // Reads two payload values from keys 3 and 4 and emits only when both match their
            // types.
            return Observable.FromEvent<PhotonNetwork.EventCallback, System.Tuple<T1, T2, int>>(
                h => new PhotonNetwork.EventCallback((byte eventCode, object content, int senderId) =>
                {
                    if (eventCode == CustomEventCode)
                    {
                        Hashtable commonHashtable = (Hashtable)content;
                        int recievedViewId = (int)commonHashtable[(byte)0];
                        if (viewId == recievedViewId)
                        {
                            object messageData1 = commonHashtable[(byte)3];
                            object messageData2 = commonHashtable[(byte)4];
                            // A mismatch in either value drops the whole event; nothing is emitted
                            // and no error is raised.
                            if (messageData1 is T1 && messageData2 is T2)
                            {
                                h(System.Tuple.Create((T1)messageData1, (T2)messageData2, senderId));
                            }
                        }
                    }
                }),
                h => PhotonNetwork.OnEventCall += h,
                h => PhotonNetwork.OnEventCall -= h
            );
        }

        /// <summary>
        /// カスタムイベントを受けた場合に呼び出し(3引数)
        /// </summary>
        public static System.IObservable<System.Tuple<T1, T2, T3, int>> OnRecievedCustomEventAsObservable<T1, T2, T3>(int viewId)
        {
            // Three-value form: payload keys 3 to 5 must match T1 to T3 in order.
            return Observable.FromEvent<PhotonNetwork.EventCallback, System.Tuple<T1, T2, T3, int>>(
                h => new PhotonNetwork.EventCallback((byte eventCode, object content, int senderId) =>
                {
                    if (eventCode == CustomEventCode)
                    {
                        Hashtable commonHashtable = (Hashtable)content;
                        int recievedViewId = (int)commonHashtable[(byte)0];
                        if (viewId == recievedViewId)
                        {
                            object messageData1 = commonHashtable[(byte)3];
                            object messageData2 = commonHashtable[(byte)4];
                            object messageData3 = commonHashtable[(byte)5];
                            if (messageData1 is T1 && messageData2 is T2 && messageData3 is T3)
                            {
                                h(System.Tuple.Create((T1)messageData1, (T2)messageData2, (T3)messageData3, senderId));
                            }
                        }
                    }
                }),
                h => PhotonNetwork.OnEventCall += h,
                h => PhotonNetwork.OnEventCall -= h
            );
        }

        /// <summary>
        /// カスタムイベントを受けた場合に呼び出し(4引数)
        /// </summary>
        public static System.IObservable<System.Tuple<T1, T2, T3, T4, int>> OnRecievedCustomEventAsObservable<T1, T2, T3, T4>(int viewId)
        {
            // Four-value form: payload keys 3 to 6 must match T1 to T4 in order.
            return Observable.FromEvent<PhotonNetwork.EventCallback, System.Tuple<T1, T2, T3, T4, int>>(
                h => new PhotonNetwork.EventCallback((byte eventCode, object content, int senderId) =>
                {
                    if (eventCode == CustomEventCode)
                    {
                        Hashtable commonHashtable = (Hashtable)content;
                        int recievedViewId = (int)commonHashtable[(byte)0];
                        if (viewId == recievedViewId)
                        {
                            object messageData1 = commonHashtable[(byte)3];
                            object messageData2 = commonHashtable[(byte)4];
                            object messageData3 = commonHashtable[(byte)5];
                            object messageData4 = commonHashtable[(byte)6];
                            if (messageData1 is T1 && messageData2 is T2 && messageData3 is T3 && messageData4 is T4)
                            {
                                h(System.Tuple.Create((T1)messageData1, (T2)messageData2, (T3)messageData3, (T4)messageData4, senderId));
                            }
                        }
                    }
                }),
                h => PhotonNetwork.OnEventCall += h,
                h => PhotonNetwork.OnEventCall -= h
            );
        }

        /// <summary>
        /// カスタムイベントを受けた場合に呼び出し(5引数)
        /// </summary>
        public static System.IObservable<System.Tuple<T1, T2, T3, T4, T5, int>> OnRecievedCustomEventAsObservable<T1, T2, T3, T4, T5>(int viewId)
        {
            // Five-value form: payload keys 3 to 7 must match T1 to T5 in order.
            return Observable.FromEvent<PhotonNetwork.EventCallback, System.Tuple<T1, T2, T3, T4, T5, int>>(
                h => new PhotonNetwork.EventCallback((byte eventCode, object content, int senderId) =>
                {
                    if (eventCode == CustomEventCode)
                    {
                        Hashtable commonHashtable = (Hashtable)content;
                        int recievedViewId = (int)commonHashtable[(byte)0];
                        if (viewId == recievedViewId)
                        {
                            object messageData1 = commonHashtable[(byte)3];
                            object messageData2 = commonHashtable[(byte)4];
                            object messageData3 = commonHashtable[(byte)5];
                            object messageData4 = commonHashtable[(byte)6];
                            object messageData5 = commonHashtable[(byte)7];
                            if (messageData1 is T1 && messageData2 is T2 && messageData3 is T3 && messageData4 is T4 && messageData5 is T5)
                            {
                                h(System.Tuple.Create((T1)messageData1, (T2)messageData2, (T3)messageData3, (T4)messageData4, (T5)messageData5, senderId));
                            }
                        }
                    }
                }),
                h => PhotonNetwork.OnEventCall += h,
                h => PhotonNetwork.OnEventCall -= h
            );
        }
        /// <summary>
        /// カスタムイベントを受けた場合に呼び出し(6引数)
        /// </summary>
        public static System.IObservable<System.Tuple<T1, T2, T3, T4, T5, T6, int>> OnRecievedCustomEventAsObservable<T1, T2, T3, T4, T5, T6>(int viewId)
        {
            // Six-value form: payload keys 3 to 8 must match T1 to T6 in order; as in the other
            // forms, the sender's actor number is the last tuple item.
            return Observable.FromEvent<PhotonNetwork.EventCallback, System.Tuple<T1, T2, T3, T4, T5, T6, int>>(
                h => new PhotonNetwork.EventCallback((byte eventCode, object content, int senderId) =>
                {
                    if (eventCode == CustomEventCode)
                    {
                        Hashtable commonHashtable = (Hashtable)content;
                        int recievedViewId = (int)commonHashtable[(byte)0];
                        if (viewId == recievedViewId)
                        {
                            object messageData1 = commonHashtable[(byte)3];
                            object messageData2 = commonHashtable[(byte)4];
                            object messageData3 = commonHashtable[(byte)5];
                            object messageData4 = commonHashtable[(byte)6];
                            object messageData5 = commonHashtable[(byte)7];
                            object messageData6 = commonHashtable[(byte)8];
                            if (messageData1 is T1 && messageData2 is T2 && messageData3 is T3 && messageData4 is T4 && messageData5 is T5 && messageData6 is T6)
                            {
                                h(System.Tuple.Create((T1)messageData1, (T2)messageData2, (T3)messageData3, (T4)messageData4, (T5)messageData5, (T6)messageData6, senderId));
                            }
                        }
                    }
                }),
                h => PhotonNetwork.OnEventCall += h,
                h => PhotonNetwork.OnEventCall -= h
            );
        }

        /// <summary>
        /// プレイヤーの接続監視。接続したプレイヤーがMasterClientになった場合に監視を引き継ぎます
        /// ※MasterClientでメソッドを実行した場合、現行のMasterClientが退出後、新規MasterClient側で再実行が必要なので、
        /// 　MasterClientに依存しない設計にしましょう
        /// </summary>
        /// <param name="connectedAction">プレイヤーが接続された場合の処理</param>
        /// <param name="disposableObject">破棄対象のオブジェクト</param>
        public static void SetPlayerConnectedAction(System.Action<PhotonPlayer> connectedAction, GameObject disposableObject)
        {
            // Both streams come from PhotonManager; the master-switch stream both ends the
            // connection watching and restarts it.
            var onMasterClientSwitchAsObservable = PhotonManager.Instance.OnMasterClientSwitchObservable;
            var onPlayerConnectedObservable = PhotonManager.Instance.OnPhotonPlayerConnectedObservable;

            // マスタークライアント引継ぎ以前(以降は破棄)
            var onPlayerConnectedUntilMasterSwitchObservable = onPlayerConnectedObservable
                .TakeUntil(onMasterClientSwitchAsObservable.Where(_ => !PhotonNetwork.isMasterClient));

            // マスタークライアントの場合
            if (PhotonNetwork.isMasterClient)
            {
                // A client that is master right now starts handling joins immediately; AddTo
                // disposes the subscription when disposableObject is destroyed.
                onPlayerConnectedUntilMasterSwitchObservable
                    .Subscribe(connectedPlayer => connectedAction(connectedPlayer))
                    .AddTo(disposableObject);
            }

            // マスタークライアント引継ぎ後(マスタークライアント引継ぎ監視 && マスタークライアントの場合)
            onMasterClientSwitchAsObservable
                .Where(_ => PhotonNetwork.isMasterClient)
                .SelectMany(_ => onPlayerConnectedUntilMasterSwitchObservable)
                .Subscribe(connectedPlayer => connectedAction(connectedPlayer))
                .AddTo(disposableObject);
        }

        /// <summary>
        /// プレイヤーの接続解除監視。現行のMasterClientが退出した場合に不正な処理を実施されないように、
        /// 新規MasterClientが処理をチェックして分岐をしている。そのため、上書きしておくこと!!!!!!!!!!!!!!!
        /// ※MasterClientでメソッドを実行した場合、現行のMasterClientが退出後、新規MasterClient側で再実行が必要なので、
        ///  MasterClientに依存しない設計にしましょう
        /// </summary>
        /// <param name="disconnectedAction">プレイヤーの接続が解除された場合の処理</param>
        /// <param name="disposableObject">破棄対象のオブジェクト</param>
        public static void SetPlayerDisconnectedAction(System.Action<PhotonPlayer> disconnectedAction, GameObject disposableObject)
        {
            // Same pattern as SetPlayerConnectedAction, applied to players leaving the room.
            var OnMasterClientSwitchAsObservable = PhotonManager.Instance.OnMasterClientSwitchObservable;
            var onPlayerDisconnectedObservable = PhotonManager.Instance.OnPhotonPlayerDisconnectedObservable;

            // Leave handling stops at the first master switch that leaves this client as
            // non-master.
            var onPlayerDisconnectedUntilMasterSwitchObservable = onPlayerDisconnectedObservable
                .TakeUntil(OnMasterClientSwitchAsObservable.Where(_ => !PhotonNetwork.isMasterClient));

            // マスタークライアントの場合
            if (PhotonNetwork.isMasterClient)
            {
                // The current master starts handling leaves at once, bound to the lifetime of
                // disposableObject.
                onPlayerDisconnectedUntilMasterSwitchObservable
                    .Subscribe(disconnectedPlayer => disconnectedAction(disconnectedPlayer))
                    .AddTo(disposableObject);
            }

            // マスタークライアント引継ぎ後(マスタークライアント引継ぎ監視 && マスタークライアントの場合)
            OnMasterClientSwitchAsObservable
                .Where(_ => PhotonNetwork.isMasterClient)
                .SelectMany(_ => onPlayerDisconnectedUntilMasterSwitchObservable)
                .Subscribe(disconnectedPlayer => disconnectedAction(disconnectedPlayer))
                .AddTo(disposableObject);
        }

        /// <summary>
        /// ポーズ監視。現行のMasterClientが退出した場合に不正な処理を実施されないように、
        /// 新規MasterClientが処理をチェックして分岐をしている。そのため、上書きしておくこと!!!!!!!!!!!!!!!
        /// ※MasterClientでメソッドを実行した場合、現行のMasterClientが退出後、新規MasterClient側で再実行が必要なので、
        ///  MasterClientに依存しない設計にしましょう
        /// </summary>
        /// <param name="pausedAction">ポーズ処理</param>
        /// <param name="disposableObject">破棄対象のオブジェクト</param>
        public static void SetMasterClientPausedAction(System.Action pausedAction, GameObject disposableObject)
        {
            // Same master-switch pattern as the player helpers, applied to the pause stream from
            // PhotonHandler.
            var onMasterClientSwitchAsObservable = PhotonManager.Instance.OnMasterClientSwitchObservable;
            var OnPauseAsObservable = PhotonHandler.OnPauseAsObservable();

            // FirstOrDefault takes a single pause per subscription, so pausedAction runs at most
            // once for each period in which this client holds the master role.
            var OnPauseUntilMasterSwitchObservable = OnPauseAsObservable
                .TakeUntil(onMasterClientSwitchAsObservable.Where(_ => !PhotonNetwork.isMasterClient))
                .FirstOrDefault();

            // マスタークライアントの場合
            if (PhotonNetwork.isMasterClient)
            {
                // A client that is master right now watches for the first pause until it loses the
                // master role or disposableObject is destroyed.
                OnPauseUntilMasterSwitchObservable
                    .Subscribe(_ => pausedAction())
                    .AddTo(disposableObject);
            }

            // マスタークライアント引継ぎ後(マスタークライアント引継ぎ監視 && マスタークライアントの場合)
            onMasterClientSwitchAsObservable
                .Where(_ => PhotonNetwork.isMasterClient)
                .SelectMany(_ => OnPauseUntilMasterSwitchObservable)
                .Subscribe(_ => pausedAction())
                .AddTo(disposableObject);
        }

        /// <summary>
        /// 対象プレイヤーが切断された場合、バッファしてのPUNのRPCが削除されるように。
        /// RemoveRpc等をを外部から呼ぶなどリフレクション的なことしているため、
        /// 特定GameObject外部で動いている監視の方が妥当
        /// </summary>
        /// <param name="photonPlayer">photonPlayer</param>
        public static void RemoveBufferedRpcsWhenDisconnect(this PhotonPlayer photonPlayer)
        {
            // The subscription is not tied to any object lifetime; it stays active for as long as
            // the disconnect stream keeps it.
            var onPlayerDisconnectedObservable = PhotonManager.Instance.OnPhotonPlayerDisconnectedObservable;
            onPlayerDisconnectedObservable
                .Where(disconnectedPlayer => photonPlayer.ID == disconnectedPlayer.ID)
                .Subscribe(_ =>
                {
                    // Drops the buffered RPCs this player sent, so players who join later do not
                    // replay them.
                    PhotonNetwork.RemoveRPCs(photonPlayer);
                });
        }

        /// <summary>
        /// 自プレイヤーが切断された場合、バッファしてのPUNのRPCが削除されるように。
        /// RemoveRpc等をを外部から呼ぶなどリフレクション的なことしているため、
        /// 特定GameObject外部で動いている監視の方が妥当
        /// </summary>
        /// <param name="photonView">photonView</param>
        public static void RemoveBufferedRpcsWhenDisconnect(this PhotonView photonView)
        {
            // Reacts only when the player that leaves has the local player's ID;
            // PhotonNetwork.player is read when the event arrives, not when the subscription is
            // made.
            var onPlayerDisconnectedObservable = PhotonManager.Instance.OnPhotonPlayerDisconnectedObservable;
            onPlayerDisconnectedObservable
                .Where(disconnectedPlayer => PhotonNetwork.player.ID == disconnectedPlayer.ID)
                .Subscribe(_ =>
                {
                    // Removes the buffered RPCs of this view only, leaving other views untouched.
                    PhotonNetwork.RemoveRPCs(photonView);
                });
        }

        public static void RemoveBufferedRpcsWhenDestroy(this PhotonView photonView)
        {
            // OnDestroyAsObservable fires when the view's GameObject is destroyed, so the buffered
            // RPCs of this view are removed at that moment.
            photonView.gameObject.OnDestroyAsObservable()
                .Subscribe(_ =>
                {
                    PhotonNetwork.RemoveRPCs(photonView);
                });
        }
    }
}
