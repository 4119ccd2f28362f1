/*
 * A tappable target with hit points and a level. Its tap collider is enabled only while it is up.
 * It picks how long to stay up or hidden, and computes damage taken and max HP from a hammer and
 * its level. Appear and Disappear force a notification even if the value is unchanged, so
 * subscribers react to every call. ApplySharedLevel can only raise the level and then refills HP,
 * while InitStatus sets both directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx;
using Selririx.Pocoran.Triggers;
using System;
using UniRx.Triggers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controller
{
    public class Mogura : HitPointObject
    {
        [SerializeField]
        private Collider2D tapCollider;
        
        [SerializeField]
        private int increaseInHp;
        
        [SerializeField]
        private float minAppearingDuration;
        
        [SerializeField]
        private float maxAppearingDuration;        
        
        [SerializeField]
        private float disappearingDuration;

        [SerializeField]
        private string kind;

        [SerializeField]
        private string name;
        
        [SerializeField]
        private long effectiveHammerId;
        
        [SerializeField]
        private int effectiveValue;
        
        /// <summary>
        /// Starts at 1, the level at which max HP equals baseHp.
        /// </summary>
        private IntReactiveProperty currentLevel = new IntReactiveProperty(1);
        public string ID { get; set; }
        public string Kind
        {
            get { return kind;}
        }

        public IReadOnlyReactiveProperty<int> CurrentLevel
        {
            get { return currentLevel; }
        }

        private ReactiveProperty<bool> isAppearing = new ReactiveProperty<bool>();
        public IReadOnlyReactiveProperty<bool> IsAppearing { get { return isAppearing; } }
        public IObservable<PointerEventData> OnTapAsObserbable
        {
            get { return tapCollider.OnPointerClickEventAsObservable(); }
        }

        public long EffectiveHammerId
        {
            get { return effectiveHammerId; }
        }

        public string Name
        {
            get { return name; }
        }

        public void Appear()
        {
            tapCollider.enabled = true;
            isAppearing.SetValueAndForceNotify(true);
        }
        
        public void Disappear()
        {
            tapCollider.enabled = false;
            isAppearing.SetValueAndForceNotify(false);
        }

        public float SelectAppearingDuration()
        {
            // Float Random.Range includes both ends, so the stay time falls anywhere in [min,
            // max].
            return UnityEngine.Random.Range(minAppearingDuration, maxAppearingDuration);
        }
        
        public float SelectDisappearingDuration()
        {
            return disappearingDuration;
        }

        /// <summary>
        /// A matching hammer has its attack multiplied by effectiveValue: attack 5 with
        /// effectiveValue 3 deals 15. Any other hammer deals its attack unchanged.
        /// </summary>
        public int GetApplyDamage(Hammer hammer)
        {
            var applyDamage = hammer.attack;
            if (hammer.hammerId == effectiveHammerId)
            {
                applyDamage *= effectiveValue;
            }

            return applyDamage;
        }

        public int GetMaxHpByCurrentLevel()
        {
            // For example, baseHp 100 and increaseInHp 20 at level 3 give 100 + 2 * 20 = 140.
            return baseHp + (currentLevel.Value - 1) * increaseInHp;
        }

        /// <summary>
        /// Never lowers the level: a shared level of 2 on a level-3 target keeps level 3. HP is
        /// reset to the current level's max either way.
        /// </summary>
        public void ApplySharedLevel(int sharedLevel)
        {
            if (currentLevel.Value < sharedLevel)
            {
                currentLevel.Value = sharedLevel;
            }

            hp.Value = GetMaxHpByCurrentLevel();
        }

        public void InitStatus(int level, int hp)
        {
            this.currentLevel.Value = level;
            this.hp.Value = hp;
        }

        /// <summary>
        /// Left empty, so this class adds no behaviour of its own on death.
        /// </summary>
        protected override void Dead()
        {
        }
    }
}
