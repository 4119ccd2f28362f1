/*
 * Spawns a particle effect on the mole when its HP drops by more than effectLowerLimit. It picks
 * the prefab of the largest damage threshold that does not exceed the hit. Each spawned effect is
 * destroyed once its particle system's duration has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selririx.Pocoran.Controller;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

public class MoguraDamageEffect : MonoBehaviour
{
    [Serializable]
    public class DamageEffect
    {
        /// <summary>
        /// Smallest damage that selects this entry.
        /// </summary>
        public int damage;
        
        public GameObject effectParticlePrefab;
    }
    
    /// <summary>
    /// このダメージに満たない時は、何もしない
    /// </summary>
    [SerializeField]
    private int effectLowerLimit = 10;
    
    [SerializeField]
    private List<DamageEffect> damageEffects;



    void Start()
    {
        Mogura mogura = GetComponent<Mogura>();
        if (mogura == null)
        {
            return;
        }
        
        // Pairwise emits nothing for the first HP value. After that, previous minus current is the
        // damage of one change, and increases give zero or less and are ignored.
        mogura.HP.Pairwise().Select(p => p.Previous - p.Current).Subscribe(damage =>
        {
            if (damage <= 0)
            {
                return;
            }

            PlayEffect(damage);
        });
    }

    void PlayEffect(int damage)
    {
        if (damage <= effectLowerLimit)
        {
            return;
        }
        
        // With thresholds 10, 30 and 50, a hit of 40 picks 30 and a hit of 60 picks 50. A hit
        // below every threshold gives null, and nothing plays.
        var damageEffect = damageEffects.Where(each => each.damage <= damage).OrderByDescending(each => each.damage).FirstOrDefault();
        if (damageEffect == null || damageEffect.damage > damage)
        {
            return;
        }
        
        var effectObj = GameObject.Instantiate(damageEffect.effectParticlePrefab);
        var effectPS = effectObj.GetComponentInChildren<ParticleSystem>();

        effectObj.gameObject.transform.position = gameObject.transform.position;
        
        effectPS.Play();
        GameObject.Destroy(effectObj.gameObject, effectPS.duration);
    }
}
