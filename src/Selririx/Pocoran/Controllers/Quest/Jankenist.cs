/*
 * Shows one side's three hands for the rock-paper-scissors task. On the player's side, Select
 * switches each hand to its chosen or unchosen image and label and disables the buttons, and
 * Release restores them. On the opponent's side only the chosen image is shown. Select also plays
 * a scale punch on the chosen image using tuning read from Janken, which Release stops.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;
using DG.Tweening;

namespace Selririx.Pocoran.Controllers.Quest {
    public class Jankenist : CustomMonoBehaviour {

        [SerializeField] Janken janken;
        [SerializeField] Janken.Target target;
        [SerializeField] Hand[] hands = new Hand[3];
        [Serializable] public class Hand {
            public Janken.Type Type;
            public Image[] Images;
            public Image[] Labels;
            public Button Button;
        }
        public Hand this[int idx] { get { return hands[idx]; } }

        public void Select(int selectIdx) {
            for (int i=0; i<hands.Length; i++) {
                Hand h = hands[i];
                bool selected = (i == selectIdx);
                // The player's side needs at least two Images and two Labels per hand. Index 0 is
                // shown for the chosen hand and index 1 for the others.
                if (target == Janken.Target.I) {
                    h.Images[0].gameObject.SetActive(selected);
                    h.Images[1].gameObject.SetActive(!selected);
                    h.Labels[0].gameObject.SetActive(selected);
                    h.Labels[1].gameObject.SetActive(!selected);
                    h.Button.enabled = false;
                } else {
                    h.Images[0].gameObject.SetActive(selected);
                }
            }

            Transform t = hands[selectIdx].Images[0].transform;
            float d = janken.PonAnimeDuration;
            Ease e = janken.PonAnimeEase;
            Vector3[] v = janken.PonAnimeScales;
            Sequence s = DOTween.Sequence();
            // The first scale is set at once and the rest are tweened in sequence. With the
            // default scales the image jumps to 2.2, then eases to 1.9 and then to 2, each over
            // PonAnimeDuration.
            for (int i=0; i< v.Length; i++) {
                if (i == 0) { t.localScale = v[i]; }
                else { s.Append(t.DOScale(v[i], d).SetEase(e)); }
            }
        }

        public void Release(int selectIdx) {
            for (int i=0; i<hands.Length; i++) {
                Hand h = hands[i];
                if (target == Janken.Target.I) {
                    h.Images[0].gameObject.SetActive(true);
                    h.Images[1].gameObject.SetActive(false);
                    h.Labels[0].gameObject.SetActive(true);
                    h.Labels[1].gameObject.SetActive(false);
                    h.Button.enabled = true;
                } else {
                    h.Images[0].gameObject.SetActive(false);
                }
            }
            Transform t = hands[selectIdx].Images[0].transform;
            // The punch tween on the chosen image is killed before its scale is reset to one, so
            // the tween cannot overwrite that scale afterwards.
            t.DOKill();
            t.localScale = Vector3.one;
        }
    }
}
