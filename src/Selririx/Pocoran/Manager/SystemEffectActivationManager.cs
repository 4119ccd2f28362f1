/*
 * Keeps one shared, lazily created reactive state per effect kind, filled from server reads and
 * writes made through SystemEffectActivationDao. A local request updates that state and sends
 * Photon event 100 carrying the kind, and receiving that event makes other clients re-read the
 * kind. Registered kinds re-read themselves each time their next boundary time passes.
 */
namespace Selririx.Pocoran.Manager
{
    using Dao;
    using Model;
    using Selririx.Framework;
    using Util;
    using UniRx;
    using UnityEngine;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using ExitGames.Client.Photon;
    
    public class SystemEffectActivationManager : SingletonMonoBehaviour<SystemEffectActivationManager> {

        readonly Dictionary<string, ReactiveProperty<SystemEffectActivation>> activations = new Dictionary<string, ReactiveProperty<SystemEffectActivation>>();
        /// <summary>
        /// Kinds that already have a confirm loop; recursive re-registrations pass false to skip
        /// this list.
        /// </summary>
        readonly List<string> registeredKinds = new List<string>();

        void Start() {
            PhotonUtil.OnRecievedCustomEventAsObservable<string>(100)
            .Subscribe(x => ConfirmActivation(x.Item1).Subscribe())
            .AddTo(this.gameObject);
        }

        static public IReadOnlyReactiveProperty<SystemEffectActivation> GetState(string kind) {
            return Instance.CreateStateIfEmpty(kind);
        }

        ReactiveProperty<SystemEffectActivation> CreateStateIfEmpty(string kind) {
            if (!activations.ContainsKey(kind)) {
                activations[kind] = new ReactiveProperty<SystemEffectActivation>();
            }
            return activations[kind];
        }

        /// <summary>
        /// Nothing is fetched until the result is subscribed; each emitted entry replaces the
        /// kind's state value.
        /// </summary>
        static public IObservable<SystemEffectActivation> ConfirmActivation(string kind) {
            return SystemEffectActivationDao.GetWWW(kind)
            .Do(x => {
                Instance.CreateStateIfEmpty(kind).Value = x;
            });
        }

        /// <summary>
        /// Lazy like ConfirmActivation; an optional server message runs before the state is set,
        /// then other clients are told to re-read the kind.
        /// </summary>
        static public IObservable<SystemEffectActivation> RequestActivation(string kind) {
            return SystemEffectActivationDao.PostWWW(kind)
            .Select((x) => {
                if (x.message != null) {
                    var responseMessage = new ResponseMessage(x.message);
                    responseMessage.Execute(Instance);
                }
                Instance.CreateStateIfEmpty(kind).Value = x.entry;
                
                PhotonUtil.SendCustomEvent(100, ReceiverGroup.Others, EventCaching.DoNotCache, new object[] { kind });
                
                return x.entry;
            });
        }

        static public void RegisterConfirmObserver(string kind, bool checkRegisterd = true) {
            var registeredKinds = Instance.registeredKinds;

            // With the check on, a second call for the same kind returns early, so only one loop
            // runs per kind.
            if (checkRegisterd) {
                if (registeredKinds.Contains(kind)) {
                    return;
                }
                registeredKinds.Add(kind);
            }

            ConfirmActivation(kind)
            .SelectMany(x => {
                return Instance.CreateStateIfEmpty(kind);
            })
            .Where(x => {
                // An active effect waits for its end and an inactive one for its next possible
                // start; DateTime.MinValue means no boundary, so no timer is set.
                return (x.result ? x.effectEndAt : x.maybeNextEffectAt) != DateTime.MinValue;
            })
            .Select(x => {
                return DateTimeManager.Timer(x.result ? x.effectEndAt : x.maybeNextEffectAt);
            })
            .Switch()
            .Catch<long, Exception>((Exception ex) => {
                return Observable.Timer(TimeSpan.FromMinutes(1));
            })
            .FirstOrDefault()
            .SubscribeWithState(kind, (_, k) => {
                RegisterConfirmObserver(k, false);
            })
            .AddTo(Instance.gameObject);
        }

    }
    
}
