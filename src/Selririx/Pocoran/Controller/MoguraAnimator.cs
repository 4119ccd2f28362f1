/*
 * Drives the mole's Animation clips from its state. Appearing plays the pop-up clip and then a
 * random idle clip. Hiding plays the down clip and deactivates the object when it ends. An HP drop
 * while up plays the hit clip and then returns to idle, and death plays the finish clip. Each
 * transition first disposes the pending follow-up timer. This stops a stale timer from switching
 * clips or hiding the object after a newer animation has begun.
 */
using UnityEngine;
using System;
using UniRx;
using UniRx.Triggers;

namespace Selririx.Pocoran.Controller
{
    using Framework;
    
    public class MoguraAnimator : CustomMonoBehaviour
    {
        [SerializeField]
        private Animation anim;
        
        [SerializeField]
        private string appearAnim = "molar_up";

        [SerializeField]
        private string[] appearingAnim;

        [SerializeField]
        private string disappearAnim = "molar_down";

        [SerializeField]
        private string disappearingAnim = "molar_hidden";
        
        [SerializeField]
        private string hitAnim = "molar_hit";
        
        [SerializeField]
        private string deadAnim = "molar_finish";

        /// <summary>
        /// The single pending follow-up timer, replaced on each clip that schedules one.
        /// </summary>
        private IDisposable animSubscriptionCancellation;

        private void Start()
        {
            Mogura mogura = GetComponent<Mogura>();
            if (mogura == null)
            {
                return;
            }
            
            mogura.IsAppearing.Subscribe(isAppear =>
            {
                CancelAnimSubscription();
                
                if (isAppear == true)
                {
                    // An earlier hide may have deactivated the object, so it is reactivated before
                    // the clip plays.
                    gameObject.SetActive(true);
                    PlayAnimAndRenturnAppearingAnimOnCompleted(appearAnim);
                    
                    return;
                }

                // A dead mole keeps its finish animation instead of playing the down clip when it
                // hides.
                if (mogura.IsDead.Value == true)
                {
                    return;
                }
                
                anim.Play(disappearAnim);
                
                var disappearAnimLength = TimeSpan.FromSeconds(anim.GetClip(disappearAnim).length);
                animSubscriptionCancellation = Observable.Timer(disappearAnimLength).Subscribe(_ =>
                {
                    gameObject.SetActive(false);
                }).AddTo(gameObject);
            });

            mogura.HP.Pairwise().Select(p => p.Previous - p.Current).Subscribe(damage =>
            {
                // Runs before the damage check, so any HP change, including an increase, cancels
                // the pending follow-up.
                CancelAnimSubscription();
                
                if (damage <= 0)
                {
                    return;
                }

                if (mogura.IsDead.Value == true || mogura.IsAppearing.Value == false)
                {
                    return;
                }

                PlayAnimAndRenturnAppearingAnimOnCompleted(hitAnim);
            });

            mogura.DeadCommand.Subscribe(x =>
            {
                CancelAnimSubscription();
                
                anim.Play(deadAnim);
                
                var deadAnimLength = TimeSpan.FromSeconds(anim.GetClip(deadAnim).length);
                // The returned timer emits one Unit after the finish clip's length.
                return Observable.Timer(deadAnimLength).Select(_ => Unit.Default);
            });
        }

        private void CancelAnimSubscription()
        {
            if (animSubscriptionCancellation != null)
            {
                animSubscriptionCancellation.Dispose();
            }
        }

        /// <summary>
        /// Plays the given clip, then after that clip's length switches to a randomly chosen
        /// appearing clip.
        /// </summary>
        private void PlayAnimAndRenturnAppearingAnimOnCompleted(string name)
        {
            anim.Play(name);
            
            var hitAnimLength = TimeSpan.FromSeconds(anim.GetClip(name).length);
            animSubscriptionCancellation = Observable.Timer(hitAnimLength).Subscribe(_ =>
            {
                // Integer Random.Range excludes the upper bound, so every index from 0 to Length -
                // 1 can be picked.
                anim.Play(appearingAnim[UnityEngine.Random.Range(0, appearingAnim.Length)]);
            }).AddTo(gameObject);
        }
    }
}
