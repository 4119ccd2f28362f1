/*
 * Builds a Spine character at runtime, lends it to callers and takes it back. Init starts the
 * CreateSpineObject coroutine. That coroutine makes a material with a placeholder texture, the
 * atlas and skeleton data assets, and a new GameObject carrying SkeletonAnimation, SkeletonUtility
 * and the four Manekin controllers. It then spawns the bone hierarchy and wires the controllers
 * together. ManekinManager.isCreatingManekin stays true from Init until the coroutine ends. The
 * private used flag and IsInit together decide isAvalable: Put and Hold mark the instance as
 * taken, and Return or DestroyManekin frees it. CopyInstance clones a built instance and gives the
 * clone its own material and data assets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Selririx.Pocoran.Controller
{
    public class ManekinController : CustomMonoBehaviour
    {
        /// <summary>
        /// True only once the build has finished and no caller holds the instance. After Put or
        /// Hold it reads false until Return, DestroyManekin or a rebuild clears used.
        /// </summary>
        public bool isAvalable
        {
            get { return IsInit() && !Used(); }
        }

        /// <summary>
        /// Shared by every instance and created only by the first Awake. It is a 1x1 texture whose
        /// one pixel is white with zero alpha, so a fresh material draws nothing visible until real
        /// textures are applied.
        /// </summary>
        private static Texture2D dummyTexture = null;

        /// <summary>
        /// Per-instance copy of the origin material, owned here and destroyed in DestroyManekin.
        /// </summary>
        private Material material;

        [SerializeField]
        private SkeletonAnimation skeletonAnimation;

        [SerializeField]
        private SkeletonUtility utility;

        [SerializeField]
        private ManekinAttachmentPointController attachmentController;

        [SerializeField]
        private ManekinAnimationController animationController;

        [SerializeField]
        private ManekinTextureController textureController;

        [SerializeField]
        private ManekinOptionItemController optionItemController;

        [SerializeField]
        private MeshRenderer meshRenderer;

        private bool used = false;

        /// <summary>
        /// 返却可能かどうか
        /// </summary>
        public bool isReturnable = true;

        private void Awake()
        {
            if (dummyTexture == null)
            {
                // SetPixel must come before Apply. Apply(false, true) uploads without mipmaps and
                // makes the texture non-readable afterwards.
                dummyTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                dummyTexture.SetPixel(0, 0, new Color(1, 1, 1, 0));
                dummyTexture.name = "manekin";
                dummyTexture.Apply(false, true);
            }
        }

        private void Start()
        {
            // Each second, while the renderer is enabled, turns the skeleton and utility
            // components back on. AddTo disposes the subscription when this component is
            // destroyed.
            Observable
                .Interval(TimeSpan.FromSeconds(1))
                .Where(_ => meshRenderer != null && skeletonAnimation != null && utility != null)
                .Subscribe(_ =>
                {
                    if (meshRenderer.enabled)
                    {
                        skeletonAnimation.enabled = true;
                        utility.enabled = true;
                    }
                })
                .AddTo(this);
        }

        private void OnDestroy()
        {
            // Tears down the generated spine object, which Put may have moved under another parent
            // and so would not be destroyed with this one.
            DestroyManekin();

            Scene currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            Debug.Log("Destory Manekin in " + currentScene.name);
        }

        /// <summary>
        /// Becomes true only after CreateSpineObject assigns textureController.manekin. Until then
        /// the Set...Data methods do nothing and never call their callbacks.
        /// </summary>
        public bool IsInit()
        {
            return skeletonAnimation != null &&
                   skeletonAnimation.gameObject != null &&
                   textureController.manekin != null;
        }

        public bool Used()
        {
            return used;
        }

        /// <summary>
        /// Marks the instance as taken without moving it, so isAvalable turns false.
        /// </summary>
        public void Hold()
        {
            used = true;
        }

        public SkeletonAnimation Manekin
        {
            get { return skeletonAnimation; }
        }

        public ManekinTextureController TextureController
        {
            get { return textureController; }
        }

        public ManekinAnimationController AnimationController
        {
            get { return animationController; }
        }

        public ManekinOptionItemController OptionController
        {
            get { return optionItemController; }
        }

        public ManekinAttachmentPointController AttachmentController
        {
            get { return attachmentController; }
        }

        public MeshRenderer MeshRenderer
        {
            get { return meshRenderer; }
        }

        /// <summary>
        /// Returns early if there is no skeleton or the parent is null. Otherwise the skeleton
        /// moves under parent with an identity local transform and takes the parent's layer. A null
        /// sorting layer falls back to "contents_high". When isStand is false, the "Stop" animation
        /// plays once instead of Stand.
        /// </summary>
        public void Put(Transform parent, bool isStand = true, string sortingLayerName = null, int sortingOrder = 0)
        {
            if (skeletonAnimation == null || parent == null) return;
            used = true;

            skeletonAnimation.transform.SetParent(parent);
            skeletonAnimation.transform.localPosition = Vector3.zero;
            skeletonAnimation.transform.localEulerAngles = Vector3.zero;
            skeletonAnimation.transform.localScale = Vector3.one;
            skeletonAnimation.gameObject.SetActive(true);
            skeletonAnimation.gameObject.layer = parent.gameObject.layer;

            if (meshRenderer != null)
            {
                meshRenderer.sortingLayerName = sortingLayerName != null ? sortingLayerName : "contents_high";
                meshRenderer.sortingOrder = sortingOrder;
            }

            if (isStand)
            {
                animationController.Stand();
            }
            else
            {
                animationController.Manekin.SetAnimation("Stop", false, null);
            }
        }

        public void Return(bool releaseCache = false)
        {
            // When isReturnable is false, nothing is reset and the instance stays marked as used.
            if(!isReturnable) return;
            used = false;

            if (textureController != null)
            {
                textureController.Show = false;
                if (releaseCache)
                {
                    textureController.ReleaseTextureCache();
                }
            }

            if (optionItemController != null)
            {
                optionItemController.DestroyItems();
            }

            if (skeletonAnimation != null && skeletonAnimation.gameObject != null)
            {
                skeletonAnimation.transform.SetParent(transform);
                skeletonAnimation.transform.localPosition = Vector3.zero;
                skeletonAnimation.transform.localEulerAngles = Vector3.zero;
                // Scale zero hides the skeleton while its GameObject stays active; Put restores
                // scale one.
                skeletonAnimation.transform.localScale = Vector3.zero;

                // Tracks are cleared first so no queued animation survives the rebuild that Reset
                // performs.
                skeletonAnimation.state.ClearTracks();
                skeletonAnimation.Reset();
            }

            if (animationController != null)
            {
                animationController.ClearForceExecuteAnimation();
            }
        }

        /// <summary>
        /// The index goes straight to textureController.InitPlayer.
        /// </summary>
        public void SetOwnedUserData(int index, Action onComplete, Action<Exception> onError = null)
        {
            if (IsInit())
            {
                textureController.InitPlayer(index, onComplete, onError);
            }
        }

        public void SetOwnedSubUserData(Action onComplete, Action<Exception> onError = null)
        {
            if (IsInit())
            {
                // Uses the saved outfit whose avatarId matches debugSubAvatarId. If none matches,
                // nothing loads and onComplete is never called.
                long id = Selririx.Pocoran.Managers.UserDataManager.Instance.debugSubAvatarId;
                UserOutfit sub = Selririx.Pocoran.Managers.UserDataManager.Instance.GetOutfit().Find(dt => dt.avatarId == id);
                if (sub != null)
                {
                    textureController.InitPlayer(sub, onComplete, onError, "avatarCompressed");
                }
            }
        }

        public void SetOtherUserData(long userId, UserOutfit outfit, Action onComplete, Action<Exception> onError, long?
            outfitAlbumId = null)
        {
            if (IsInit())
            {
                textureController.InitOtherPlayer(userId, outfit, onComplete, onError, outfitAlbumId);
            }
        }

        public void InitPlayerForUrl(string url, UserOutfit outfit, Action onComplete, Action<Exception> onError)
        {
            if (IsInit())
            {
                // Passes a fixed user id and no album id, so the texture controller works from
                // url.
                textureController.InitOtherPlayer(99999999, outfit, onComplete, onError, null, url);
            }
        }

        /// <summary>
        /// マネキン
        /// </summary>
        /// <param name="defaultAtlasText"></param>
        /// <param name="defaultJsonText"></param>
        /// <param name="origin"></param>
        /// <param name="isTrueColor"></param>
        public void Init(TextAsset defaultAtlasText, TextAsset defaultJsonText, Material origin, bool isTrueColor)
        {
            // Set before the coroutine starts. CreateSpineObject clears it on both its success and
            // failure paths. Both branches end up running CreateSpineObject.
            ApplicationMonoBehaviour<ManekinManager>.Instance.isCreatingManekin = true;
            if (textureController == null)
            {
                StartCoroutine(InnerInit(defaultAtlasText, defaultJsonText, origin, isTrueColor));
            }
            else
            {
                StartCoroutine(CreateSpineObject(defaultAtlasText, defaultJsonText, origin));
            }
        }

        /// <summary>
        /// Yielding the inner enumerator makes this coroutine finish only when CreateSpineObject
        /// does.
        /// </summary>
        private IEnumerator InnerInit(TextAsset defaultAtlasText, TextAsset defaultJsonText, Material origin, bool isTrueColor)
        {
            yield return CreateSpineObject(defaultAtlasText, defaultJsonText, origin);
        }

        /// <summary>
        ///     マネキンの消去
        /// </summary>
        public void DestroyManekin()
        {
            // Resets used in every case. Only when a skeleton exists does it destroy the material,
            // the four controllers and the spine GameObject, then null the fields. A second call
            // therefore only resets used.
            used = false;
            if (skeletonAnimation != null)
            {
                if (material != null)
                {
                    // A material made with new Material is not destroyed along with a GameObject,
                    // so it is destroyed explicitly.
                    Destroy(material);
                }
                if (optionItemController != null)
                {
                    Destroy(optionItemController);
                }
                if (attachmentController != null)
                {
                    Destroy(attachmentController);
                }
                if (textureController != null)
                {
                    Destroy(textureController);
                }
                if (animationController != null)
                {
                    Destroy(animationController);
                }
                if (skeletonAnimation != null)
                {
                    Destroy(skeletonAnimation.gameObject);
                }
                material = null;
                // Unity destroys objects at the end of the frame, so the fields are nulled at once
                // to make IsInit and Put see the teardown immediately.
                skeletonAnimation = null;
                attachmentController = null;
                animationController = null;
                textureController = null;
                optionItemController = null;
            }
        }

        /// <summary>
        ///     SpineObjectの作成
        /// </summary>
        /// <returns>
        ///     The spine object.
        /// </returns>
        /// <param name='defaultAtlasText'>
        ///     Default atlas text.
        /// </param>
        /// <param name='defaultJsonText'>
        ///     Default json text.
        /// </param>
        /// <param name='origin'>
        ///     Origin.
        /// </param>
        private IEnumerator CreateSpineObject(TextAsset defaultAtlasText, TextAsset defaultJsonText, Material origin)
        {
            Debug.Log("CreateSpineObject: " + gameObject.name + " isCreatingManekin: " + ApplicationMonoBehaviour<ManekinManager>.Instance.isCreatingManekin);
            // Any earlier build is removed first, so calling Init again replaces the skeleton
            // instead of adding another.
            DestroyManekin();

            // Each instance gets its own copy, so changing mainTexture affects only this
            // character.
            material = new Material(origin);
            material.mainTexture = dummyTexture;

            AtlasAsset atlasAsset = ScriptableObject.CreateInstance<AtlasAsset>();
            atlasAsset.atlasFile = defaultAtlasText;
            atlasAsset.materials = new Material[1];
            atlasAsset.materials[0] = material;

            SkeletonDataAsset dataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();

            dataAsset.atlasAssets = new AtlasAsset[1];
            dataAsset.atlasAssets[0] = atlasAsset;

            dataAsset.skeletonJSON = defaultJsonText;
            // Empty mix arrays and a defaultMix of 0 make animation changes cut with no blending.
            // A scale of 0.01 maps 100 skeleton units to one Unity unit.
            dataAsset.fromAnimation = new string[0];
            dataAsset.toAnimation = new string[0];
            dataAsset.duration = new float[0];
            dataAsset.defaultMix = 0;
            dataAsset.scale = 0.01f;

            GameObject go = new GameObject("SpineObject");
            skeletonAnimation = go.AddComponent<SkeletonAnimation>();
            utility = go.AddComponent<SkeletonUtility>();
            attachmentController = go.AddComponent<ManekinAttachmentPointController>();
            optionItemController = go.AddComponent<ManekinOptionItemController>();
            animationController = go.AddComponent<ManekinAnimationController>();
            textureController = go.AddComponent<ManekinTextureController>();

            // Fetched rather than added, because adding SkeletonAnimation already brings a
            // MeshRenderer. It starts disabled, and Start's timer only re-enables the skeleton
            // once something turns the renderer on.
            meshRenderer = go.GetComponent<MeshRenderer>();
            meshRenderer.sortingLayerName = "contents_high";
            meshRenderer.sortingOrder = 0;
            meshRenderer.enabled = false;
            //Attaches the SkeletonDataAsset to the SkeletonAnimation.
            skeletonAnimation.skeletonDataAsset = dataAsset;
            skeletonAnimation.initialSkinName = "default";

            var player = ColomeUtil.GetMyPlayer();
            // While the local player is walking, generation waits until the walk ends and then
            // another 0.35 seconds.
            if (player != null && player.gridWalk != null && player.gridWalk.isMoving)
            {
                yield return new WaitUntil(() => !player.gridWalk.isMoving);
                yield return new WaitForSeconds(0.35f);
            }

            //Required: Call Reset to generate the Skeleton object.
            skeletonAnimation.Reset();

            // Waits one frame after Reset before setting the looping Stand animation.
            yield return null;

            skeletonAnimation.loop = true;
            skeletonAnimation.AnimationName = "Stand";

            GameObject root = null;
            // The hierarchy spawns asynchronously over several frames. It spawns at once in this
            // frame if this controller is the manager's player or UserSettings.IsDummy() is true.
            // Either way the result lands in root.
            if (!(ApplicationMonoBehaviour<ManekinManager>.Instance.player == this
                || UserSettings.IsDummy()))
            {
                yield return StartCoroutine(
                    utility.SpawnHierarchyAsync(SkeletonUtilityBone.Mode.Follow, true, true, true,
                        gameobject => { root = gameobject; }));
            }
            else
            {
                root = utility.SpawnHierarchy(SkeletonUtilityBone.Mode.Follow, true, true, true);
            }

            // If the hierarchy did not spawn, the build is torn down and the creating flag is
            // cleared. IsInit then stays false, so the instance never counts as available.
            if (root == null)
            {
                Debug.LogError("マネキン生成に失敗したのでリセットします");
                DestroyManekin();
                ApplicationMonoBehaviour<ManekinManager>.Instance.isCreatingManekin = false;
                yield break;
            }

            attachmentController.root = root.transform;
            animationController.manekin = skeletonAnimation;
            // This assignment makes IsInit true. It comes after the root check, so a failed build
            // never reports itself as initialized.
            textureController.manekin = skeletonAnimation;

            go.transform.SetParent(gameObject.transform);
            go.transform.localPosition = Vector3.zero;
            // A finished build is free to lend, even if it was held before the rebuild.
            used = false;
            ApplicationMonoBehaviour<ManekinManager>.Instance.isCreatingManekin = false;
        }

        /// <summary>
        /// sc must already be built, because its skeletonAnimation data is read directly.
        /// Instantiate remaps the clone's serialized references to its own copied components. The
        /// clone then gets a new material and new atlas and skeleton data assets built from sc's
        /// atlas file and JSON. sc's parsed SkeletonData goes into copyData before Reset.
        /// </summary>
        public static ManekinController CopyInstance(ManekinController sc, Material mat)
        {
            ManekinController controller = Instantiate(sc);
            controller.material = new Material(mat);
            controller.material.mainTexture = dummyTexture;

            AtlasAsset atlasAsset = ScriptableObject.CreateInstance<AtlasAsset>();
            atlasAsset.atlasFile = sc.skeletonAnimation.skeletonDataAsset.atlasAssets[0].atlasFile;
            atlasAsset.materials = new Material[1];
            atlasAsset.materials[0] = controller.material;
            SkeletonDataAsset dataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();

            dataAsset.atlasAssets = new AtlasAsset[1];
            dataAsset.atlasAssets[0] = atlasAsset;

            dataAsset.skeletonJSON = sc.skeletonAnimation.skeletonDataAsset.skeletonJSON;
            dataAsset.fromAnimation = new string[0];
            dataAsset.toAnimation = new string[0];
            dataAsset.duration = new float[0];
            dataAsset.defaultMix = 0;
            dataAsset.scale = 0.01f;

            controller.skeletonAnimation.skeletonDataAsset = dataAsset;
            // The utility's renderer is given the same new data asset so it matches the animation
            // component.
            controller.utility.skeletonRenderer.skeletonDataAsset = dataAsset;

            // Both material slots point at the clone's own material, so it does not share sc's.
            controller.meshRenderer.material = controller.material;
            controller.meshRenderer.sharedMaterial = controller.material;

            dataAsset.copyData = sc.skeletonAnimation.skeletonDataAsset.SkeletonData;
            controller.skeletonAnimation.Reset();

            return controller;
        }
    }
}
