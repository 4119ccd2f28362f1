/*
 * Loads option item prefabs for an outfit's light-flagged items from asset bundles and attaches
 * them to this character through ManekinAttachmentPointController. Init clears the current items,
 * then calls Add for each item whose master has the light flag. Add loads asynchronously, so an
 * item is tracked only once its prefab arrives. Enable, Show and Hide switch loaded items on or
 * off, and DestroyItems destroys them and clears the attachment points.
 */
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
// ------ MonoBehaviour list ------
// ManekinOptionItemController


    [RequireComponent(typeof(ManekinAttachmentPointController))]
    public class ManekinOptionItemController : CustomMonoBehaviour
    {
        #region constants

        public const string BundleKey = "Option";

        #endregion

        #region private parameters

        private ManekinAttachmentPointController attachmentController;

        public UserOutfit outfit;

        /// <summary>
        /// Keyed by outfit entry. Entries appear only when a load completes, so Show or Hide called
        /// earlier does nothing for that item.
        /// </summary>
        private Dictionary<UserOutfitData, ManekinAttachmentObjectGroupController> lightItems = new Dictionary<UserOutfitData, ManekinAttachmentObjectGroupController>();

        #endregion

        #region public methods

        public ManekinAttachmentPointController AttachmentController
        {
            get
            {
                // Looked up lazily, because RequireComponent guarantees the component but nothing
                // assigns it.
                if (attachmentController == null)
                {
                    attachmentController = GetComponent<ManekinAttachmentPointController>();
                }

                return attachmentController;
            }
        }

        public void Init(UserOutfit outfit)
        {
            this.outfit = outfit;
            DestroyItems();

            foreach (var data in outfit.items)
            {
                var master = data.GetMaster();
                if (master.GetLightFlag())
                {
                    this.Add(data);
                }
            }
        }


        public void Add(UserOutfitData data)
        {
            // Bundle id is the master's bundle id plus a suffix; for example, "abc" becomes
            // "abc_Option_prefab".
            var id = data.GetMaster().GetBundleId() + "_Option_prefab";

            SingleAssetBundleManager.Instance.Load<GameObject>(id, false)
                .Subscribe(
                    (obj) =>
                    {
                        GameObject item = Instantiate(obj) as GameObject;

                        // Adding the same data twice replaces the entry with the newer instance,
                        // and the earlier instance is no longer tracked.
                        lightItems[data] = item.GetComponent<ManekinAttachmentObjectGroupController>();

                        lightItems[data].Init(AttachmentController);
                    });
        }

        public bool Enable
        {
            set
            {
                // Write-only; the value is applied to every item loaded so far.
                foreach (KeyValuePair<UserOutfitData, ManekinAttachmentObjectGroupController> pair in lightItems)
                {
                    pair.Value.Enable = (value);
                }
            }
        }

        /// <summary>
        /// 持っているアトッチメントを全て削除
        /// </summary>
        public void DestroyItems()
        {
            foreach (KeyValuePair<UserOutfitData, ManekinAttachmentObjectGroupController> pair in lightItems)
            {
                pair.Value.Destroy();
            }

            this.lightItems.Clear();

            // Reads the field, not the property, so the attachment points are cleared only if the
            // controller has already been looked up.
            if (attachmentController != null)
            {
                attachmentController.ClearAttachments();
            }
        }

        public void Show(UserOutfitData data)
        {
            if (this.lightItems.ContainsKey(data))
            {
                lightItems[data].Enable = (true);
            }
        }

        public void Hide(UserOutfitData data)
        {
            if (this.lightItems.ContainsKey(data))
            {
                lightItems[data].Enable = (false);
            }
        }

        #endregion
    }
}
