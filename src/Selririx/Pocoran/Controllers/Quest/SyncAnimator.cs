/*
 * Keeps named UnityEngine.Animation and Spine SkeletonAnimation references and plays them on every
 * client through one Photon RPC. Callers queue entries with Set, SetAnimation, SetSkeleton or
 * SetPlayer. Play then sends the entries as parallel arrays, starts an optional completion timer
 * from the last entry's length, and clears the queue. Each client's RPC looks keys up in its own
 * registries, so the same keys must be registered everywhere; player entries instead resolve a
 * user id to that player's skeleton. The singleton lives on the Labyrinth prefab and is assigned
 * when that prefab is created.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Controller;

namespace Selririx.Pocoran.Controllers.Quest
{
    /// <summary>
    /// 同期用のアニメーターコントローラークラス
    /// </summary>
    public class SyncAnimator : MonoBehaviour
    {
        // Singleton
        private static SyncAnimator instance;
        // 他プレイヤーからの利用に備えFrameworkのSingleが使えないので手動設定
        public static SyncAnimator Instance
        {
            get
            {
                if (instance == null)
                {
                    // A missing instance creates the whole Labyrinth prefab, and that creation
                    // sets this field through the setter.
                    Labyrinth.CreateLabyrinthAndSyncAnimatorInstance();
                }
                return instance;
            }
            set
            {
                instance = value;
            }
        }

        [SerializeField]
        private PhotonView photonView;

        // 各ドアギミックの Animation を子から自身で登録して、
        // キーを用いて再生コマンドを送ることで同期できるようにする
        private Dictionary<string, UnityEngine.Animation> animations = new Dictionary<string, UnityEngine.Animation>();
        // nested spine animation
        private Dictionary<string, SkeletonAnimation> skeletons = new Dictionary<string, SkeletonAnimation>();

        [Serializable]
        private class Anime
        {
            /// <summary>
            /// A queued entry. Type picks which registry or player lookup resolves Key, and an
            /// empty Name means the default clip for Unity animations.
            /// </summary>
            public Type Type;
            public string Key;
            public string Name = string.Empty;
            public bool Loop;
        }
        /// <summary>
        /// Holds pending entries between Set calls and Play; every Play clears it.
        /// </summary>
        private List<Anime> animes = new List<Anime>();

        /// <summary>
        /// UnityAnimationを登録してPlayできるようにする
        /// </summary>
        public SyncAnimator Register(string key, UnityEngine.Animation anime)
        {
            // Dictionary.Add throws on a duplicate key, so each key can be registered only once
            // until it is unregistered.
            animations.Add(key, anime);
            return this;
        }
        /// <summary>
        /// SkeletonAnimationを登録してPlayできるようにする
        /// </summary>
        public SyncAnimator Register(string key, SkeletonAnimation anime)
        {
            skeletons.Add(key, anime);
            return this;
        }
        /// <summary>
        /// Animationの登録解除
        /// </summary>
        public SyncAnimator Unregister(string key)
        {
            // Removes the key from both registries; a missing key is ignored.
            if (animations.ContainsKey(key)) animations.Remove(key);
            if (skeletons.ContainsKey(key)) skeletons.Remove(key);
            return this;
        }
        public SyncAnimator Unregister(UnityEngine.Animation anime)
        {
            foreach (var kvp in animations)
            {
                if (kvp.Value == anime)
                {
                    animations.Remove(kvp.Key);
                    // Breaking right after Remove stops the loop before the enumerator advances
                    // over the changed dictionary, which would throw. Only the first matching
                    // entry is removed.
                    break;
                }
            }
            return this;
        }
        public SyncAnimator Unregister(SkeletonAnimation anime)
        {
            foreach (var kvp in skeletons)
            {
                if (kvp.Value == anime)
                {
                    skeletons.Remove(kvp.Key);
                    break;
                }
            }
            return this;
        }

        public enum Type
        {
            Animation,
            Skeleton,
            Player,
        }
        private SkeletonAnimation GetSkeleton(Type type, string key)
        {
            if (type == Type.Skeleton)
            {
                // Uses the indexer, so an unregistered skeleton key throws KeyNotFoundException.
                return skeletons[key];
            }
            else if (type == Type.Player)
            {
                long userId;
                // Player keys are user ids as text; for example, "1024" parses to 1024. Text that
                // is not a number, or a player who is absent, yields null, and the entry is
                // skipped.
                if (!long.TryParse(key, out userId)) return null;

                var player = OutingPlayerManager.Instance.GetPlayer(userId);
                return (player != null) ? player.SkeletonAnimation : null;
            }
            return null;
        }

        /// <summary>
        /// UnityAnimationのキーと再生するアニメーション名で指定して再生できるようにする
        /// </summary>
        public SyncAnimator SetAnimation(string key, string name = "")
        {
            return Set(Type.Animation, key, name, false);
        }
        /// <summary>
        /// SkeletonAnimationのキーと再生するアニメーション名で指定して再生できるようにする
        /// </summary>
        public SyncAnimator SetSkeleton(string key, string name = "", bool loop = false)
        {
            return Set(Type.Skeleton, key, name, loop);
        }
        /// <summary>
        /// プレイヤーに対してモーション再生、必ずアニメ名とループ指定が必要
        /// </summary>
        public SyncAnimator SetPlayer(OutingPlayerController player, string name = "", bool loop = false)
        {
            // The user id becomes a string key, so player entries travel in the same string array
            // as the other kinds.
            return Set(Type.Player, player.UserId.ToString(), name, loop);
        }
        public SyncAnimator Set(Type type, string key, string name = "", bool loop = false)
        {
            animes.Add(new Anime() { Type = type, Key = key, Name = name, Loop = loop });
            return this;
        }

        /// <summary>
        /// 複数アニメーション同時の登録済み系統アニメーションの再生、完了通知あり
        /// </summary>
        /// <para>Ex: SyncAnimator.Instance.SetAnimation(key).Play(OnComplete);</para>
        /// <para>Ex: SyncAnimator.Instance.SetSkeleton(key).SetPlayer(player).Play(OnComplete);</para>
        public SyncAnimator Play(Action onComplete = null)
        {
            // Entries go out as four parallel arrays with the enum cast to int, so index i
            // describes the same entry on every client.
            var types = animes.Select(a => (int)a.Type).ToArray();
            var keys = animes.Select(a => a.Key).ToArray();
            var names = animes.Select(a => a.Name).ToArray();
            var loops = animes.Select(a => a.Loop).ToArray();
            // AllViaServer routes the call through the server, so the caller plays the entries
            // too, in the server's order.
            photonView.RPC("PlaySyncAnimatorRpc", PhotonTargets.AllViaServer, types, keys, names, loops);
            if (onComplete != null)
            {
                // 後ろのアニメーション終了後にコールバックコール
                var lastAnimeKeyInfo = animes.Last();
                if (lastAnimeKeyInfo.Type == Type.Animation)
                {
                    // 対象のアニメーション取得
                    var unityAnimation = animations[lastAnimeKeyInfo.Key];
                    // 名前が指定されたアニメならどれか
                    var clip = string.IsNullOrEmpty(lastAnimeKeyInfo.Name)
                        ? unityAnimation.clip
                        : unityAnimation[lastAnimeKeyInfo.Name].clip;

                    // アニメーション終了時間
                    var lastTimeRange = TimeSpan.FromSeconds(clip.length);
                    // 終了時間のタイマー開始
                    Observable.Timer(lastTimeRange)
                        .SubscribeWithState(onComplete, (t, _onComplete) =>
                        {
                            // 終了した時点で呼び出し
                            _onComplete();
                        });
                }
                else
                {
                    var skeleton = GetSkeleton(lastAnimeKeyInfo.Type, lastAnimeKeyInfo.Key);
                    if (skeleton != null)
                    {
                        // アニメーション終了時間
                        var animation = skeleton.state.Data.skeletonData.FindAnimation(lastAnimeKeyInfo.Name);
                        // When the name is not found in the Spine data, or the skeleton is null,
                        // onComplete is never called. Looping does not extend the timer, which
                        // fires after one pass.
                        if (animation != null)
                        {
                            var lastTimeRange = TimeSpan.FromSeconds(animation.duration);
                            // 終了時間のタイマー開始
                            Observable.Timer(lastTimeRange)
                                .SubscribeWithState(onComplete, (t, _onComplete) =>
                                {
                                    // 終了した時点で呼び出し
                                    _onComplete();
                                });
                        }
                    }
                }
            }
            // Clearing the queue after sending lets the next chain start fresh.
            animes.Clear();
            return this;
        }

        // 登録済み系統アニメーションの再生
        [PunRPC]
        private void PlaySyncAnimatorRpc(int[] types, string[] keys, string[] names, bool[] loops)
        {
            for (int i = 0; i < types.Length; i++)
            {
                var type = (Type)types[i];
                var key = keys[i];
                var name = names[i];
                var loop = loops[i];
                if (type == Type.Animation)
                {
                    var unityAnimation = animations[key];
                    // Objects are activated before playing, so an inactive gimmick becomes visible
                    // and can run.
                    unityAnimation.gameObject.SetActive(true);

                    // An empty name plays the component's default clip.
                    if (!string.IsNullOrEmpty(name)) unityAnimation.Play(name);
                    else unityAnimation.Play();
                }
                else
                {
                    var skeleton = GetSkeleton(type, key);
                    if (skeleton != null)
                    {
                        skeleton.gameObject.SetActive(true);

                        skeleton.SetAnimation(name, loop, null);
                    }
                }
            }
        }
    }
}
