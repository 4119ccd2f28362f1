/*
 * Shows a particle effect on the mole while it is up and the local user's selected hammer is the
 * one this mole is weak to, and destroys it otherwise. It reacts to every IsAppearing notification
 * and reuses the existing instance while it is alive, parenting it to the mole each time.
 */
using System;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Models;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

public class MoguraEffectiveEffect : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem effectParticlePrefab;

    /// <summary>
    /// After Destroy, Unity's null comparison reports this as null, so the next matching appearance
    /// creates a fresh instance.
    /// </summary>
    private ParticleSystem _effectParticleObj;

    [SerializeField]
    private Vector3 offset = Vector3.zero;
    
    [SerializeField]
    private int sortingOrder = -1;
    
    void Start()
    {
        Mogura mogura = GetComponent<Mogura>();
        if (mogura == null)
        {
            return;
        }
        
        mogura.IsAppearing.Subscribe(isAppear =>
        {
            ApplyEffect(mogura, isAppear);
        });
    }

    void ApplyEffect(Mogura mogura, bool isAppear)
    {
        var userId = UserSettings.GetId();
        // Both showing and removing are skipped when the local user has no hammer selected or
        // their hammer cannot be fetched.
        if (!EnhanceManager.IsSelectedHamemr(userId))
        {
            return;
        }

        var hammer = EnhanceManager.GetHammerSync(userId);
        if (hammer == null)
        {
            return;
        }

        if (isAppear && mogura.EffectiveHammerId == hammer.hammerId)
        {
            if (_effectParticleObj == null)
            {
                _effectParticleObj = GameObject.Instantiate(effectParticlePrefab);
            }

            // Passing false keeps the prefab's own local position and rotation, now relative to
            // the mole.
            _effectParticleObj.transform.SetParent(mogura.gameObject.transform, false);
            _effectParticleObj.Play();
        }
        else
        {
            if (_effectParticleObj != null)
            {
                GameObject.Destroy(_effectParticleObj.gameObject);
            }
        }
    }
}
