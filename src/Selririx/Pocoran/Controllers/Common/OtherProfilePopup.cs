/*
 * Opens a profile popup for another player. It adds one coordinate column to the scroll content
 * per entry of the seven-entry list built at the top, wires three actions, and opens. The actions
 * are, in order: a visit confirmation, a friend-request confirmation followed by a sent notice,
 * and cancel. Tapping the cover also cancels. The close buttons of both confirmations run
 * onCancelAction. The execute path runs onExecuteAction only when it is non-null.
 */
using UnityEngine.UI;
using Selririx.Framework;
using System;
using Selririx.Pocoran.Managers;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controllers.Common
{
    public class OtherProfilePopup : BasePopup
    {
        public Image imgAvatar; //サムネイル画像
        public Text txtName; //名前
        public Text txtLevel; //レベル
        public Text txtFriendNum; //友達数
        public Text txtIntroduction; //自己紹介

        public OtherPlayerCoordinateColumn coordinatePrefab;
        public ScrollRect scroll;

        public static readonly int COORDINATE_FRAME_SIZE = 256;
        public static readonly int COORDINATE_COLUMN_SIZE = 48;

        public void SetInfo(int photonID, Action onExecuteAction, Action onCancelAction)
        {
            List<object> t = new List<object>();
            t.Add(string.Empty);
            t.Add(string.Empty);
            t.Add(string.Empty);
            t.Add(string.Empty);
            t.Add(string.Empty);
            t.Add(string.Empty);
            t.Add(string.Empty);

            int count = t.Count;

            Transform root = scroll.content;
            var i = 0;
            for (i = 0; i < count; i++)
            {
                // Each column is instantiated from the prefab, placed under the scroll content,
                // and given a newly constructed UserOutfitData stamped with the current local
                // time.
                var coordinate = Instantiate(coordinatePrefab);
                coordinate.transform.SetParent(root);
                coordinate.transform.localScale = Vector2.one; //not change scale when change parent
                coordinate.SetInfo(new UserOutfitData(), System.DateTime.Now);


            }

            if (count < (COORDINATE_COLUMN_SIZE / COORDINATE_FRAME_SIZE))
            {
                scroll.verticalScrollbar.gameObject.SetActive(false);
                scroll.enabled = false;
            }

            // Wraps onExecuteAction in a null check so the popups can be handed this action even
            // when the caller passed null.
            Action execute = () =>
            {
                if (onExecuteAction != null)
                {
                    onExecuteAction();
                }
            };

            Action move = () =>
            {
                PopupManager.Instance.CreateBasicPopup(
                    "訪問しますか？",
                    onCancelAction,
                    new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CLOSE, onCancelAction),
                    new BasicPopup.ButtonInfo(BasicPopup.ButtonType.MOVE, execute)
                );
            };

            Action send = () =>
            {
                PopupManager.Instance.CreateBasicPopup(
                    "フレンドリクエストを送りますか？",
                    onCancelAction,
                    new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CLOSE, onCancelAction),
                    new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => {

                        // After OK, a second popup reports the send. Its close button, and the
                        // action passed as its second argument, run execute rather than cancel.
                        PopupManager.Instance.CreateBasicPopup(
                            "送信しました",
                            execute,
                            new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CLOSE, execute)
                        );

                    })
                );
            };

            // The array order sets which action the popup receives first: visit, then friend
            // request, then cancel.
            SetAction( new Action[] { move, send, onCancelAction });
            SetCoverClickedAction(onCancelAction);

            Open();
        }

    }
}
