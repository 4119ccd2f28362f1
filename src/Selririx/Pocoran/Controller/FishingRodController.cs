/*
 * Drives a fishing rod made of three parts: a Spine skeleton, a line renderer running from the rod
 * tip to the float, and a FishingFloatController that receives every stage. The expected order is
 * Create, then Attach to a mannequin, then one Throw variant whose throw animation hands over to
 * the matching looping Hit. After that comes the matching End, whose float callback hides
 * everything through Disable; Fail is the other way out. Attach starts a subscription that keeps
 * the line between tip and float, and Disable or Destroy dispose of it.
 */
using DG.Tweening;

using Selririx.Framework;
using static Selririx.Pocoran.Models.ActionPoint;

using Spine;
using Spine.Unity;

using UniRx;

using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    public class FishingRodController : CustomMonoBehaviour
    {
        [SerializeField]
        string attachmentId = "054_arm_item02";

        [SerializeField]
        FishingFloatController fishingFloatController;

        [SerializeField]
        SkeletonAnimation skeletonAnimation;

        [SerializeField]
        Renderer rodRenderer;

        [SerializeField]
        LineRenderer lineRenderer;

        [SerializeField]
        Transform tipTransform;

        [SerializeField]
        string throwAnimation = "Fishing1_Throw";
        [SerializeField]
        string normalHitAnimation = "Fishing2_NormalHit";
        [SerializeField]
        string normalEndAnimation = "Fishing2_NormalEnd";
        [SerializeField]
        string rareHitAnimation = "Fishing2_RareHit";
        [SerializeField]
        string rareEndAnimation = "Fishing2_RareEnd";
        [SerializeField]
        string superRareHitAnimation = "Fishing2_SuperRareHit";
        [SerializeField]
        string superRareEndAnimation = "Fishing3_SuperRareEnd";
        [SerializeField]
        string failAnimation = "Fishing4_Stop";

        // 固定値軍団 光るとこでアタッチしたやつが見栄え良くなるように置いた
        Vector3 fixedAttachePoint = new Vector3(-0.58f, -0.31f, 0f);
        Vector3 fixedRotation = new Vector3(0f, 0f, 270.1f);
        Vector3 fixedScale = new Vector3(-1f, 1f, 1f);

        System.IDisposable fishingLineConnectorDisposable = Disposable.Empty;

        public static readonly string ROD_RESOUCES_PATH = "Outing/Fishing/FishingRod";

        /// <summary>
        /// Loads the prefab from Resources on each call and returns a new instance, which Awake
        /// hides until Attach shows it.
        /// </summary>
        public static FishingRodController Create()
        {
            // 安全に読み込めそうにないので、エラー出ます
            var fishingRodPrefab = UnityEngine.Resources.Load<FishingRodController>(ROD_RESOUCES_PATH);
            return Instantiate(fishingRodPrefab);
        }

        /// <summary>
        /// Each getter falls back to a component lookup when its serialized reference is
        /// unassigned, and caches the result. The rod renderer comes from the skeleton's object,
        /// the line from the children, and the tip defaults to the line's own transform.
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

        public Renderer RodRenderer
        {
            get
            {
                if (rodRenderer == null)
                {
                    rodRenderer = SkeletonAnimation.GetComponent<Renderer>();
                }
                return rodRenderer;
            }
        }

        public LineRenderer LineRenderer
        {
            get
            {
                if (lineRenderer == null)
                {
                    lineRenderer = GetComponentInChildren<LineRenderer>();
                }
                return lineRenderer;
            }
        }

        public Transform TipTransform
        {
            get
            {
                if (tipTransform == null)
                {
                    tipTransform = LineRenderer.transform;
                }
                return tipTransform;
            }
        }

        /// <summary>
        /// The getter reads only the rod renderer, while the setter sets both rod and line; the
        /// float's visibility is not part of this property.
        /// </summary>
        public bool Show
        {
            get
            {
                return RodRenderer.enabled;
            }

            set
            {
                RodRenderer.enabled = value;
                LineRenderer.enabled = value;
            }
        }

        void Awake()
        {
            Show = false;
        }

        /// <summary>
        /// Plays the throw once, with a callback into NormalHit, while the float starts its own
        /// throw at the same moment. The Rare and SuperRare variants differ only in their hit and
        /// float calls.
        /// </summary>
        public void NormalThrow()
        {
            SkeletonAnimation.SetAnimation(throwAnimation, false, () =>
            {
                NormalHit();
            });
            fishingFloatController.NormalThrow();
        }

        public void RareThrow()
        {
            SkeletonAnimation.SetAnimation(throwAnimation, false, () =>
            {
                RareHit();
            });
            fishingFloatController.RareThrow();
        }

        public void SuperRareThrow()
        {
            SkeletonAnimation.SetAnimation(throwAnimation, false, () =>
            {
                SuperRareHit();
            });
            fishingFloatController.SuperRareThrow();
        }

        // 腰掛けてる場面から持ち上げてる場面スキップするときとかのため
        public void NormalHit(float time = 0)
        {
            // Loops the hit on track 0 and then moves the new entry's time. For example, time 1.5
            // starts the loop 1.5 seconds in, and the default 0 starts it from the beginning.
            SkeletonAnimation.state.SetAnimation(0, normalHitAnimation, true);
            SkeletonAnimation.state.GetCurrent(0).time = time;
            fishingFloatController.NormalHit();
        }

        public void RareHit(float time = 0)
        {
            SkeletonAnimation.state.SetAnimation(0, rareHitAnimation, true);
            SkeletonAnimation.state.GetCurrent(0).time = time;
            fishingFloatController.RareHit();
        }

        public void SuperRareHit(float time = 0)
        {
            SkeletonAnimation.state.SetAnimation(0, superRareHitAnimation, true);
            SkeletonAnimation.state.GetCurrent(0).time = time;
            fishingFloatController.SuperRareHit();
        }

        /// <summary>
        /// The end animation has no callback; cleanup waits for the float to finish its own end and
        /// then calls Disable.
        /// </summary>
        public void NormalEnd(Transform parent)
        {
            SkeletonAnimation.SetAnimation(normalEndAnimation, false, null);
            fishingFloatController.NormalEnd(() =>
            {
                Disable(parent);
            });
        }

        public void RareEnd(Transform parent)
        {
            SkeletonAnimation.SetAnimation(rareEndAnimation, false, null);
            fishingFloatController.RareEnd(() =>
            {
                Disable(parent);
            });
        }

        public void SuperRareEnd(Transform parent)
        {
            SkeletonAnimation.SetAnimation(superRareEndAnimation, false, null);
            fishingFloatController.SuperRareEnd(() =>
            {
                Disable(parent);
            });
        }

        public void CatchItem(Sprite itemSprite, System.Action onCompleted)
        {
            fishingFloatController.CatchItem(itemSprite, onCompleted);
        }

        /// <summary>
        /// Leaves the rod visible on the non-looping fail animation but hides the line and the
        /// float. The line subscription stays active.
        /// </summary>
        public void Fail()
        {
            SkeletonAnimation.state.SetAnimation(0, failAnimation, false);
            fishingFloatController.Disable();
            LineRenderer.enabled = false;
        }

        /// <summary>
        /// Clears every track and moves the skeleton object back under this transform before
        /// hiding. The subscription starts as Disposable.Empty, so disposing it before any Attach
        /// does nothing.
        /// </summary>
        public void Disable(Transform parent)
        {
            fishingFloatController.Disable();
            fishingLineConnectorDisposable.Dispose();
            if (SkeletonAnimation != null)
            {
                SkeletonAnimation.state.ClearTracks();
                SkeletonAnimation.transform.SetParent(transform);
            }
            Show = false;
        }

        /// <summary>
        /// Disposes of the line subscription, destroys the float, then destroys the object holding
        /// the skeleton.
        /// </summary>
        public void Destroy()
        {
            fishingLineConnectorDisposable.Dispose();
            fishingFloatController.Destroy();
            GameObject.Destroy(SkeletonAnimation.gameObject);
        }

        public void Attach(ManekinController manekin, Vector3 scale)
        {
            (manekin.AttachmentController).Attach(attachmentId, SkeletonAnimation.gameObject, Vector3.zero, 0, scale, fixedAttachePoint, fixedRotation, fixedScale);
            Show = true;
            var manekinSortingOrder = manekin.MeshRenderer.sortingOrder;
            RodRenderer.sortingOrder = manekinSortingOrder - 1;
            LineRenderer.sortingOrder = manekinSortingOrder + 1;
            fishingFloatController.SetSortingOrder(manekinSortingOrder + 2);

            Transform floatTransform = fishingFloatController.FloatTransform;
            // ObserveEveryValueChanged checks the two x positions every frame and emits when one
            // changes. Either change redraws both ends of the line, so purely vertical movement
            // does not redraw it.
            fishingLineConnectorDisposable = Observable.Merge(
                floatTransform.ObserveEveryValueChanged(t => t.position.x),
                TipTransform.ObserveEveryValueChanged(t => t.position.x)).Subscribe(x =>
            {
                LineRenderer.SetPosition(0, TipTransform.position);
                LineRenderer.SetPosition(1, floatTransform.position);
            });
        }

        public void SetSkin(string skinName)
        {
            // The same skin name is applied to both the rod and the float.
            SkeletonAnimation.skeleton.SetSkin(skinName);
            fishingFloatController.SetSkin(skinName);
        }

        public bool IsAttached(ManekinController manekin) {
            return manekin.AttachmentController.IsAttached(attachmentId, SkeletonAnimation.gameObject);
        }

        public void SetDirectionAndDownPos(Direction direction){
            fishingFloatController.SetDirectionAndDownPos(direction);
        }
    }
}
