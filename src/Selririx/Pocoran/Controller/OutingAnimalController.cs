/*
 * Drives an animal task object whose skeleton animation and looping ambient sound follow its
 * state. SetEnough and OnRecastEnd start the default loop and spawn one positioned copy of
 * defaultSound. SetNotEnough, OnRecastStart and the success callback stop and destroy that copy.
 * iDefaultSound is the single shared handle to it: a copy is spawned only when the handle is null,
 * and every teardown nulls it, so copies never stack. On success, PrizeGroupCode chooses which
 * player animation runs before onComplete.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;

namespace Selririx.Pocoran.Controller
{
    public class OutingAnimalController : TaskObjectBaseController
    {
        [SerializeField]
        protected SkeletonAnimation skeletonAnimation;

        [SerializeField]
        public string successAnimationName;

        [SerializeField]
        public string defaultAnimationName;

        [SerializeField]
        public string sleepAnimationName;

        [SerializeField]
        public string awakeAnimationName;

        public Managers.SoundManager defaultSound;

        private Managers.SoundManager iDefaultSound;

        #region PROPERTY
        public override bool RequiredStart => false;

        /// <summary>
        /// Falls back to GetComponent on this GameObject when the serialized field is unassigned.
        /// If nothing is found, the field stays null and every access tries again.
        /// </summary>
        public SkeletonAnimation SkeletonAnimation
        {
            get
            {
                if (skeletonAnimation == null)
                {
                    skeletonAnimation = GetComponent<SkeletonAnimation>();
                }

                return skeletonAnimation;
            }
        }
        #endregion PROPERTY

        #region PUBLIC METHOD
        public override void Initialize(Transform parent, Model.FieldObject fieldObject, Model.MappedFieldObject mappedFieldObject)
        {
            base.Initialize(parent, fieldObject, mappedFieldObject);
        }
        #endregion PUBLIC METHOD

        #region PUBLIC METHOD

        /// <summary>
        /// Tints each entry of renderer.materials and ignores index. In Unity, reading materials
        /// gives this renderer its own material instances, so shared materials are left untouched.
        /// </summary>
        public override void SetColor(Color color, int index = 0)
        {
            foreach (Material item in renderer.materials)
            {
                item.color = color;
            }
        }

        /// <summary>
        /// Loops the default animation on track 0. The null check on iDefaultSound means repeated
        /// calls keep the one playing copy instead of adding more.
        /// </summary>
        public override void SetEnough()
        {
            SkeletonAnimation.state.SetAnimation(0, defaultAnimationName, true);

            if (defaultSound != null && iDefaultSound == null)
            {
                iDefaultSound = Instantiate(defaultSound);

                iDefaultSound.transform.position = this.transform.position;

                iDefaultSound.Play();
            }
        }

        /// <summary>
        /// Loops the sleep animation, then stops the sound and destroys its GameObject. Nulling the
        /// handle lets a later SetEnough spawn a fresh copy.
        /// </summary>
        public override void SetNotEnough()
        {
            SkeletonAnimation.state.SetAnimation(0, sleepAnimationName, true);

            if (iDefaultSound != null)
            {
                if (iDefaultSound.IsPlaying())
                {
                    iDefaultSound.Stop();
                }

                Destroy(iDefaultSound.gameObject);
                iDefaultSound = null;
            }
        }

        /// <summary>
        /// The sound teardown is appended to onComplete before the switch, so every branch runs it.
        /// That includes the default branch, which completes at once. Delegates run in the order
        /// added, so the caller's handlers run first and the teardown runs last.
        /// </summary>
        public override void OnTaskSuccess(System.Action onComplete)
        {
            Controllers.OutingPlayerController player = Managers.Outing.OutingPlayerManager.Instance.PlayerController;

            //食品、動物が消えたときに音を消す
            onComplete += () =>
            {
                if (iDefaultSound != null)
                {
                    if (iDefaultSound.IsPlaying())
                    {
                        iDefaultSound.Stop();
                    }

                    Destroy(iDefaultSound.gameObject);
                    iDefaultSound = null;
                }
            };

            // The object's success animation starts now and plays alongside the player animation
            // chosen below.
            SkeletonAnimation.SetAnimation(successAnimationName);

            // PrizeGroupCode 1, 2 and 3 select the Normal, Rare and SuperRare player keys. For
            // example, 2 plays "Animal_Rare" and then calls the combined onComplete. Any other
            // code skips the player animation.
            switch (PrizeGroupCode)
            {
                case 1:
		            player.SetAnimationKeySync("Animal_Normal", false, () => onComplete());
                    break;
                case 2:
		            player.SetAnimationKeySync("Animal_Rare", false, () => onComplete());
                    break;
                case 3:
		            player.SetAnimationKeySync("Animal_SuperRare", false, () => onComplete());
                    break;
                default:
                    onComplete();
                    break;
            }
        }

        public override void OnRecastStart()
        {
            base.OnRecastStart();

           // Drops the ambient sound after the base recast handling so the animal is silent during
           // the recast.
           if (iDefaultSound != null)
            {
                if (iDefaultSound.IsPlaying())
                {
                    iDefaultSound.Stop();
                }

                Destroy(iDefaultSound.gameObject);
                iDefaultSound = null;
            }
        }

        public override void OnRecastEnd()
        {
            // Plays the awake animation once. Its callback then restores the default loop and
            // respawns the sound, doing the same work as SetEnough.
            SkeletonAnimation.SetAnimation(awakeAnimationName, false, () =>
            {
                SkeletonAnimation.SetAnimation(defaultAnimationName, true);

                if (defaultSound != null && iDefaultSound == null)
                {
                    iDefaultSound = Instantiate(defaultSound);

                    iDefaultSound.transform.position = this.transform.position;

                    iDefaultSound.Play();
                }
            });
        }
        #endregion PUBLIC METHOD
    }
}
