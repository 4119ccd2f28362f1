/*
 * The invite page. On open it requests the available issuers, builds one button per issuer under
 * issuerListNode, and each button opens that issuer's actionUrl through UrlSchemeUtil. An issuer
 * can be requested before the list arrives: issuerOnShown holds it until Open's success handler
 * uses it, so the post view opens right after loading.
 */
namespace Selririx.Pocoran.Controllers.Friend
{
    using Selririx.Pocoran.Controllers.Common;
    using Selririx.Pocoran.Dao;
    using Selririx.Pocoran.Model;
    using Selririx.Pocoran.Util;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// 友だち招待のページ. 招待を送れる先 (issuer) を並べ、選んだ先の投稿画面を開く
    /// </summary>
    public class InvitationPageController : TabSwitchContentsController
    {
        public InvitationHeaderController header;
        public RectTransform main;
        public RectTransform messageField;
        public Text message;
        public RectTransform issuerListNode;
        public UICommonButton issuerButtonPrefab;

        private readonly InviteFriendIssuerDao issuerDao = new InviteFriendIssuerDao();
        private readonly List<UICommonButton> issuerButtons = new List<UICommonButton>();
        private InviteFriendIssuer[] issuers;
        /// <summary>
        /// The issuer waiting to be opened; it is cleared once a successful load uses it.
        /// </summary>
        private string issuerOnShown;

        /// <summary>
        /// 開いた時にすぐ投稿画面を出す招待先を決める
        /// </summary>
        public void SetInvitationIssuerOnShown(string issuer)
        {
            this.issuerOnShown = issuer;
        }

        public override void Open(Action<bool> callback)
        {
            base.Open(callback);
            this.main.gameObject.SetActive(true);
            this.messageField.gameObject.SetActive(false);
            this.issuerDao.Request(list => {
                this.SetIssuers(list);
                if (!string.IsNullOrEmpty(this.issuerOnShown))
                {
                    // Read and cleared before use, so a later open does not repeat it.
                    var issuer = this.issuerOnShown;
                    this.issuerOnShown = null;
                    this.ShowInvitationPostView(issuer);
                }
                callback(true);
            }, ex => {
                // On error the list becomes empty, which shows the cannot-invite message.
                // issuerOnShown is kept for the next open.
                this.SetIssuers(null);
                callback(false);
            });
        }

        public override void Close()
        {
            this.ClearButtons();
            this.main.gameObject.SetActive(false);
            this.messageField.gameObject.SetActive(false);
            base.Close();
        }

        /// <summary>
        /// 招待先の投稿画面を開く
        /// </summary>
        public void ShowInvitationPostView(string issuer)
        {
            // If no list has loaded yet, the request is remembered instead of dropped, and Open
            // uses it after loading.
            if (this.issuers == null)
            {
                this.issuerOnShown = issuer;
                return;
            }
            // Array.Find returns the first issuer with this name. An unknown name, or an empty
            // actionUrl, does nothing.
            var target = Array.Find(this.issuers, i => i.issuer == issuer);
            if (target != null && !string.IsNullOrEmpty(target.actionUrl))
            {
                UrlSchemeUtil.Execute(target.actionUrl, null, true);
            }
        }

        private void SetIssuers(InviteFriendIssuer[] list)
        {
            this.ClearButtons();
            // null becomes an empty array, so issuers is non-null after any load, and
            // ShowInvitationPostView no longer defers.
            this.issuers = list ?? new InviteFriendIssuer[0];
            var isEmpty = this.issuers.Length == 0;
            this.messageField.gameObject.SetActive(isEmpty);
            this.message.text = isEmpty ? "いまは招待できません。" : string.Empty;
            foreach (var issuer in this.issuers)
            {
                // Copied into a local so each button's handler keeps its own issuer name.
                var name = issuer.issuer;
                var button = Instantiate(this.issuerButtonPrefab);
                button.transform.SetParent(this.issuerListNode, false);
                button.name = "issuer:" + name;
                // GetComponentInChildren also checks the button's own object, so the first Text
                // found there or below gets the name.
                var label = button.GetComponentInChildren<Text>();
                if (label != null)
                {
                    label.text = name;
                }
                button.SetAction(b => this.ShowInvitationPostView(name));
                this.issuerButtons.Add(button);
            }
        }

        private void ClearButtons()
        {
            foreach (var button in this.issuerButtons)
            {
                if (button != null)
                {
                    Destroy(button.gameObject);
                }
            }
            this.issuerButtons.Clear();
        }
    }
}
