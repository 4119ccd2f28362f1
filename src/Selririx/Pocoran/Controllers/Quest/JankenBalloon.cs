/*
 * Cycles the idle balloon through the three hand sprites, keeping only the sprite for the current
 * type active. Play stops any previous cycle, shows Rock and advances one hand every duration
 * seconds. Stop disposes the timer and hides the balloon.
 */
using UniRx;
using UnityEngine;
using System;
using Selririx.Framework;

namespace Selririx.Pocoran.Controllers.Quest {
    public class JankenBalloon : CustomMonoBehaviour {

        [SerializeField] Janken janken;
        [SerializeField] SpriteRenderer[] sprites = new SpriteRenderer[3];
        public SpriteRenderer this[int idx] { get { return sprites[idx]; } }

        Janken.Type type;
        IDisposable player;

        public void Set(Janken.Type type) {
            this.type = type;
            int idx = (int)type;
            for (int i=0; i<sprites.Length; i++) {
                sprites[i].gameObject.SetActive(i == idx);
            }
        }

        public void Play(float duration) {
            Stop();
            gameObject.SetActive(true);
            Set(Janken.Type.Rock);
            player = Observable
                .Interval(TimeSpan.FromSeconds(duration))
                .Subscribe(t => {
                    // Wraps around modulo 3: Paper (2) plus 1 becomes 0, which is Rock.
                    Janken.Type next = (Janken.Type)((int)(type + 1) % 3);
                    Set(next);
                })
                .AddTo(this);
        }

        public void Stop() {
            if (player != null) {
                player.Dispose();
            }
            gameObject.SetActive(false);
        }
    }
}
