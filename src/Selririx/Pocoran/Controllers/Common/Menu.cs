/*
 * Keeps the four edge menus (top, right, left, bottom) of the main menu and the left menu's
 * message field in their shown or hidden places, and stores the choice in PlayerPrefs so it holds
 * across launches. Awake places the panels at once from the saved choice. Later changes go through
 * IsShow or SetVisibility into UpdatePosition, which slides each panel with a half-second DOTween
 * animation. The private state field caches the flag that UpdatePosition reads. Init hands every
 * menu the same null-guarded callbacks.
 */
namespace Selririx.Pocoran.Controllers.Common
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    using DG.Tweening;

    using Selririx.Framework;

    using Selririx.Pocoran.Brains;
    using Selririx.Pocoran.Controllers;
    using Selririx.Pocoran.Managers;
    using Selririx.Pocoran.Utils;

    /// <summary>
    /// メインメニュー
    /// </summary>
    public class Menu : SingletonMonoBehaviour<Menu>
    {
        /// <summary>表示座標リスト</summary>
        public static readonly List<Vector2> ShowPosition = new List<Vector2>()
        {
            new Vector2(0f, 960f),
            new Vector2(540f, 960f),
            new Vector2(-540f, 720f),
            new Vector2(0f, -960f)
        };

        /// <summary>見えない座標リスト</summary>
        public static readonly List<Vector2> HidePosition = new List<Vector2>()
        {
            new Vector2(0f, 1280f),
            new Vector2(810f, 960f),
            new Vector2(-810f, 720f),
            new Vector2(0f, -1180f)
        };

        /// <summary>メッセージ強制表示時の表示座標リスト</summary>
        public static readonly List<Vector2> MessageForceDisplayShowPosition = new List<Vector2>()
        {
            new Vector2(540f, -28f),
            new Vector2(0f, 692f)
        };

        /// <summary>メッセージ強制表示時の見えない座標リスト</summary>
        public static readonly List<Vector2> MessageForceDisplayHidePosition = new List<Vector2>()
        {
            new Vector2(810f, -28f),
            new Vector2(0f, 912f)
        };

        /// <summary>メニューコンテナ</summary>
        public GameObject container;

        /// <summary>左メニュー</summary>
        public LeftMenu leftMenu;

        /// <summary>右メニュー</summary>
        public RightMenu rightMenu;

        /// <summary>上メニュー</summary>
        public TopMenu topMenu;

        /// <summary>下メニュー</summary>
        public BottomMenu bottomMenu;

        /// <summary>ポップアップを閉じた時の再生するサウンド</summary>
        public SoundManager closeSound;

        /// <summary>メッセージフィールド</summary>
        public RectTransform messageTrans;

        /// <summary>ステート</summary>
        private int state;

        /// <summary>トランスフォーム</summary>
        private RectTransform[] trans = new RectTransform[4];

        /// <summary>
        /// [固定] メインメニューの表示/非表示
        /// </summary>
        public bool IsShow
        {
            // The default of 1 means that on first launch, with nothing saved yet, the menu counts
            // as shown.
            get
            {
                return PlayerPrefs.GetInt(SaveKeys.MainMenuState, 1) == 1;
            }

            set
            {
                // The flag is written before SetVisibility runs, so the saved value and the state
                // field agree, and Save then flushes it to disk; SetVisibility on its own only
                // moves the panels and does not persist anything.
                PlayerPrefs.SetInt(SaveKeys.MainMenuState, value ? 1 : 0);
                this.SetVisibility(value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        protected override void Awake()
        {
            // The singleton registration in the base Awake has to happen before anything else in
            // this method.
            base.Awake();

            // Passing false turns off tween recycling by default, so each DOAnchorPos below makes
            // a fresh tween.
            DG.Tweening.DOTween.Init(false);

            // The state is seeded from the same key as IsShow, so a later UpdatePosition without
            // SetVisibility keeps the saved choice.
            this.state = PlayerPrefs.GetInt(SaveKeys.MainMenuState, 1);

            // The array order of top, right, left and bottom must match the index order of
            // ShowPosition and HidePosition; for example, index 1 pairs the right menu with (540,
            // 960) when shown and (810, 960) when hidden.
            this.trans[0] = this.topMenu.transform;
            this.trans[1] = this.rightMenu.transform;
            this.trans[2] = this.leftMenu.transform;
            this.trans[3] = this.bottomMenu.transform;

            // This replaces whatever was assigned to messageTrans in the inspector with the left
            // menu's message object.
            this.messageTrans = this.leftMenu.objMessage.GetComponent<RectTransform>();

            // At startup the panels are set directly rather than tweened, so the menu appears
            // already in its saved place.
            var list = this.IsShow ? Menu.ShowPosition : Menu.HidePosition;

            for (int i = 0 ; i < this.trans.Length ; i++)
            {
                this.trans[i].anchoredPosition = list[i];
            }
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <remarks>
        /// 各メニューの初期化を行います。
        /// すべてのメニューが同一条件で初期化されてしまうため、
        /// 足りない実装をしないように注意する。漏れないようにすること
        /// </remarks>
        /// <param name="onClickedAction">クリック時に呼び出されるメソッド</param>
        /// <param name="onPopupClosedAction">ポップアップを閉じた時に呼び出されるメソッド</param>
        /// <param name="onClickedTerm">クリック毎に呼び出されるバリデートメソッド</param>
        public void Init(Action onClickedAction, Action onPopupClosedAction, Func<bool> onClickedTerm)
        {
            // The three wrappers let each menu call its callbacks without null checks; a null
            // onClickedTerm counts as true, so clicks are always allowed when no check is given.
            Action safeOnClickedAction = () =>
            {
                if (onClickedAction != null) onClickedAction();
            };

            Action safeOnPopupClosedAction = () =>
            {
                if (onPopupClosedAction != null)
                {
                    onPopupClosedAction();
                }
            };

            Func<bool> safeOnClickedTerm = () =>
            {
                return (onClickedTerm == null || onClickedTerm());
            };

            var support = SingletonMonoBehaviour<Support>.Instance;

            #region メニューボタンの初期化

            this.leftMenu.Init(safeOnClickedAction, safeOnPopupClosedAction, safeOnClickedTerm);
            this.rightMenu.Init(safeOnClickedAction, safeOnPopupClosedAction, safeOnClickedTerm);
            this.topMenu.Init(safeOnClickedAction, safeOnPopupClosedAction, safeOnClickedTerm);
            // The bottom menu takes no popup-closed callback, only the click action and the click
            // check.
            this.bottomMenu.Init(safeOnClickedAction, safeOnClickedTerm);

            #endregion
        }

        /// <summary>
        /// 表示、非表示を設定
        /// </summary>
        /// <param name="isVisible">表示するかどうか</param>
        public void SetVisibility(bool isVisible)
        {
            this.state = isVisible ? 1 : 0;

            // The left menu's message is hidden only while that menu's object is active.
            if (!isVisible && this.leftMenu.gameObject.activeSelf)
            {
                this.leftMenu.HideMessage();
            }

            this.UpdatePosition();
        }

        /// <summary>
        /// 位置の強制更新
        /// </summary>
        public void UpdatePosition()
        {
            var isShow = this.state == 1;
            var list = isShow ? Menu.ShowPosition : Menu.HidePosition;

            for (int i = 0 ; i < this.trans.Length ; i++)
            {
                // Killing with false stops any running tween without jumping it to its end, so a
                // quick show-then-hide reverses smoothly from the current spot instead of two
                // tweens fighting.
                this.trans[i].DOKill(false);
                this.trans[i].DOAnchorPos(list[i], 0.5f, false);
            }

            var rotateZ = isShow ? 0 : 180;
            // The hide button's image turns 180 degrees while hidden, matching the 0.5 second
            // slide of the panels.
            this.bottomMenu.btnHide.imgButton.rectTransform.DOLocalRotate(new UnityEngine.Vector3(0, 0, rotateZ), 0.5f);

            var messageList = isShow ? Menu.MessageForceDisplayShowPosition : Menu.MessageForceDisplayHidePosition;

            // In ForceDisplay or AlwaysDisplay the message slides to index 1, for example (0, 692)
            // when shown or (0, 912) when hidden. In any other mode it snaps at once to index 0,
            // for example (810, -28) when hidden.
            if (this.leftMenu.MessageMode == MenuMessageMode.ForceDisplay
            ||  this.leftMenu.MessageMode == MenuMessageMode.AlwaysDisplay)
            {
                this.messageTrans.DOKill(false);
                this.messageTrans.DOAnchorPos(messageList[1], 0.5f, false);
            }
            else
            {
                this.messageTrans.anchoredPosition = messageList[0];
            }
        }
    }
}
