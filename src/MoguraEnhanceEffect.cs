/*
 * Plays a hit effect whose look depends on the level of the attacker's hammer. On each HP
 * decrease, it looks up the last attacker's hammer. If the hammer's level exceeds
 * effectLowerLimit, it spawns the prefab of a matching level range at this object's position. The
 * subscription is bound to the mole's game object.
 */
using System;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Models;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;

public class MoguraEnhanceEffect : MonoBehaviour
{
    [Serializable]
    public class EnhanceEffect
    {
        public int minLevel;
        
        public int maxLevel;
        
        public GameObject effectParticlePrefab;

        /// <summary>
        /// Inclusive at both ends: with minLevel 4 and maxLevel 6, levels 4, 5 and 6 match.
        /// </summary>
        public bool IsSatisfied(int level)
        {
            if (minLevel <= level && level <= maxLevel)
            {
                return true;
            }
            return false;
        }
    }
    
    /// <summary>
    /// このレベルに満たない時は、何もしない
    /// </summary>
    [SerializeField]
    private int effectLowerLimit = 3;
    
    [SerializeField]
    private List<EnhanceEffect> enhanceEffects;
    
    void Start()
    {
        Mogura mogura = GetComponent<Mogura>();
        if (mogura == null)
        {
            return;
        }

        mogura.HP.Pairwise().Select(p => p.Previous - p.Current).Subscribe(damage =>
        {
            if (damage <= 0)
            {
                return;
            }

            // An attacker id of 0 is skipped without a hammer lookup.
            if (mogura.LastAttackerUserId == 0)
            {
                return;
            }

            var hammer = EnhanceManager.GetHammerSync(mogura.LastAttackerUserId);
            if (hammer == null)
            {
                return;
            }

            PlayEffect(hammer.level);
        }).AddTo(mogura.gameObject);
    }

    void PlayEffect(int hammerLevel)
    {
        // With the default limit of 3, hammers up to level 3 show nothing.
        if (hammerLevel <= effectLowerLimit)
        {
            return;
        }
        
        // When ranges overlap, the highest minLevel wins. For example, ranges 4–10 and 7–9 both
        // match level 8, and the 7–9 entry is used. A level in no range plays nothing.
        var enhanceEffect = enhanceEffects.Where(each => each.IsSatisfied(hammerLevel)).OrderByDescending(each => each.minLevel).FirstOrDefault();
        if (enhanceEffect == null)
        {
            return;
        }

        var effectObj = GameObject.Instantiate(enhanceEffect.effectParticlePrefab);
        var effectPS = effectObj.GetComponentInChildren<ParticleSystem>();

        effectObj.gameObject.transform.position = gameObject.transform.position;
        
        effectPS.Play();
        GameObject.Destroy(effectObj.gameObject, effectPS.duration);
    }
}
