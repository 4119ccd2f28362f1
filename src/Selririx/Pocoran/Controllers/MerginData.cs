/*
 * Gathers the greeting-balloon taps of every tutorial NPC into one stream. Subscribers do not need
 * to track each NPC themselves.
 */
using System;
using System.Linq;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Quest;
using UniRx;

namespace Selririx.Pocoran.Controllers
{
    /// <summary>
    /// お出かけ広場にいるチュートリアルのキャラたちの知らせを一つにまとめる
    /// </summary>
    public class MerginData : SingletonMonoBehaviour<MerginData>
    {
        /// <summary>
        /// どのチュートリアルのキャラでも、挨拶の吹き出しがタップされたら
        /// </summary>
        public IObservable<Tuple<TutorialNPCController, PlayerBalloonController>> OnShowGreetingBalloonTutorialAsObservable(Func<Tuple<TutorialNPCController, PlayerBalloonController>, bool> predicate)
        {
            // The NPCs are collected once, at the moment of the call. NPCs created later are not
            // part of the merged stream.
            var npcs = FindObjectsOfType<TutorialNPCController>();
            return Observable.Merge(npcs.Select(npc => npc.OnTapGreetingBalloonAsObservable(predicate)));
        }
    }
}
