/*
 * Shows a short text alert, such as a network warning, drawn as a message text plus a shadow text
 * that carry the same string. ShowAlert picks a parent, builds the view through Init, places the
 * text with StartShowAlert and then starts StartHideAlert. StartHideAlert fades the text, moves it
 * up, clears it and restores the font sizes. The isAlerting flag and a non-empty message text both
 * block a new alert until the hide sequence has finished.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Manager
{
/// <summary>
/// 通信エラーやメンテナンス通知などの情報をプレイヤーへ送信するクラス
/// 見るのはプレイヤーさんなので基本日本語表記を行う
/// </summary>
public class NetworkAlertManager : Selririx.Framework.ApplicationMonoBehaviour<NetworkAlertManager>
{
	/// <summary>
	/// ネットワークアラートメッセージを一元管理するクラス
	/// </summary>
	public class NetworkAlertMessage
    {
        /// <summary>
        /// ネットワークが10秒ほど不安定な際に送信するメッセージ
        /// </summary>
        public static readonly string TEN_SECOND_WARNING = "通信速度が不安定になっています";
    }

    /// <summary>
    /// 通知の表示位置を決める列挙型
    /// </summary>
    public enum ShowAnchor
    {
        // 画面をタップした時の座標を基準に表示を行う
        /// <summary>
        /// タップした座標
        /// </summary>
        TouchPosition,

        // 上部から若干下によせた位置のTopAnchor
        /// <summary>
        /// 画面上部
        /// </summary>
        CenterTop,

        // 中央寄せのMiddleAnchor
        /// <summary>
        /// 画面中央
        /// </summary>
        CenterMiddle,
    }

	public RectTransform container;
	public Text txtMessage;
	public Text txtShadow;
	public SoundManager alertSound;

    private bool interrupted = false;
    private bool isAlerting = false;
	/// <summary>
	/// Height of the reference layout used to map screen coordinates; the offsets bound where the
	/// alert may appear.
	/// </summary>
	private int height = 1920;
	private int offsetBottom = 200;
	private int offsetTop = 150;
    /// <summary>
    /// Font sizes recorded by Init so that StartHideAlert can undo SetSize.
    /// </summary>
    private int messageStartFontSize;
    private int shadowStartFontSize;
    private bool isInit;

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// コンポーネントを初期化する
    /// </summary>
    private void Init(GameObject _obj = null)
    {
        if (container == null)
        {
            RectTransform rect = null;
            // The prefab is loaded only when no container is set, so later calls reuse the same
            // instance.
            GameObject instance = Instantiate(Resources.Load("Prefabs/Common/NetworkAlertMessage") as GameObject);
            rect = instance.transform as RectTransform;

            container = rect;
        }

        Transform parent = null;
        if (_obj != null)
        {
            // With a loading canvas given, the alert goes under its "Container" child; otherwise
            // under the main UI panel.
            parent = _obj.transform.FindChild("Container").gameObject.transform;
        }
        else
        {
            parent = GameObject.Find("UICanvas/Middle/Panel").transform;
        }
        container.SetParent(parent);
        container.DOScale(new Vector3(1f, 1f, 1f), 0.01f);
        container.localPosition = Vector3.zero;

        Text txtMsg = container.transform.FindChild("Normal").gameObject.GetComponent<Text>();
        Text txtShadow = container.transform.FindChild("Shadow").gameObject.GetComponent<Text>();

        this.txtMessage = txtMsg;
        this.txtShadow = txtShadow;
        // These starting sizes are taken again on every Init.
        this.messageStartFontSize = txtMessage.fontSize;
        this.shadowStartFontSize = txtShadow.fontSize;
    }

    /// <summary>
    /// 表示フォントサイズを調節する
    /// </summary>
    /// <returns>The size.</returns>
    /// <param name="size">表示フォントサイズ.</param>
    public NetworkAlertManager SetSize(int size)
    {
        txtMessage.fontSize = size;
        txtShadow.fontSize = size;
        // Returns the manager so that calls can be chained.
        return this;
    }

	/// <summary>
	/// 表示開始アニメーションを開始する
	/// </summary>
	/// <returns><c>true</c>, if show alert was started, <c>false</c> otherwise.</returns>
	/// <param name="message">メッセージ.</param>
	/// <param name="anchor">表示位置.</param>
	private bool StartShowAlert(string message, ShowAnchor anchor)
    {
        if (container == null || txtMessage == null || txtShadow == null)
        {
            Debug.Log("resource attach error");
            return false;
        }
        // Text still showing means the previous alert has not been cleared, so this one is
        // refused.
        if (txtMessage.text.Length > 0)
        {
            return false;
        }

        isAlerting = true;
        interrupted = false;
        
        // Maps the pointer height to the 1920 reference. On a 1080-pixel-high screen with the
        // pointer at 540 this gives 960.
        float basePosition = (float)height / (float)Screen.height * Input.mousePosition.y;
        switch (anchor)
        {
            case ShowAnchor.TouchPosition:
                // Clamped between 200 and 1770 so the text stays away from the bottom and top
                // edges.
                int tap = height - offsetTop;
                if (basePosition > tap)
                {
                    basePosition = tap;
                }
                else if (basePosition < offsetBottom)
                {
                    basePosition = offsetBottom;
                }
                break;
            case ShowAnchor.CenterTop:
                // 1920 * 4 / 5 = 1536.
                basePosition = (height * 4) / 5;
                break;

            case ShowAnchor.CenterMiddle:
            default:
                basePosition = height / 2;
                break;
        }

        txtMessage.text = message;
        txtShadow.text = message;
        // Shifted down by offsetBottom: a base of 960 puts the container at y 760.
        container.anchoredPosition = new Vector3(0f, basePosition - offsetBottom, 0f);

        return true;
    }

	/// <summary>
	/// 表示終了アニメーションを開始する
	/// </summary>
	private void StartHideAlert()
	{
		Vector2 movePos = new Vector2 (this.container.anchoredPosition.x, this.container.anchoredPosition.y + 100f);
		Debug.LogWarning ("HideAlertStart");
		
		// After one second both texts fade to zero alpha over one second, while the container
		// moves up 100 units over 2.1 seconds.
		DOVirtual.DelayedCall(1f, () => {
				DOTween.ToAlpha(
					() => txtMessage.color,
					x => txtMessage.color = x,
					0f, 1f);
				DOTween.ToAlpha(
					() => txtShadow.color,
					x => txtShadow.color = x,
					0f, 1f);
			})
			.OnComplete(() => {

			container.DOAnchorPos(movePos, 2.1f).OnComplete(() =>
				{
					// A duration of 0 restores full alpha at once, so the next alert starts
					// visible.
					DOTween.ToAlpha(
					() => txtMessage.color,
					x => txtMessage.color = x,
					1f, 0f);
					DOTween.ToAlpha(
						() => txtShadow.color,
						x => txtShadow.color = x,
						1f, 0f);
					// Clearing the text is what lets StartShowAlert accept the next alert.
					txtMessage.text =string.Empty;
					txtShadow.text = string.Empty;

					txtMessage.fontSize = this.messageStartFontSize;
					txtShadow.fontSize = this.shadowStartFontSize;

					isAlerting = false;
				});
			});
	}

	/// <summary>
	/// 表示する
	/// </summary>
	/// <returns>The alert.</returns>
	/// <param name="message">Message.</param>
	public IEnumerator ShowAlert(string message, ShowAnchor anchor)
	{
		if (isAlerting)
		{
			yield break;
		}
		Debug.LogWarning("10second warning message " + message);

		GameObject tempObj = GameObject.Find("PreloadRoot");
		// The parent object is looked up once, before this wait begins.
		yield return new WaitUntil(() => tempObj != null);

		Transform loadingCanvas = tempObj.transform.FindChild("LoadingPunyuCanvas(Clone)");
		GameObject loadingObj = loadingCanvas != null ? loadingCanvas.gameObject : null;
		// An active loading canvas takes the alert so that it shows above the loading screen.
		if (loadingObj != null && loadingObj.activeSelf)
		{
			Init(loadingObj);
		}
		else
		{
			Init(null);
		}
        // One frame passes between reparenting and positioning.
        yield return null;

		bool isShown = StartShowAlert (message, anchor);
		if (!isShown)
        {
			yield break;
		}

		yield return null;
		
        StartHideAlert();
	}

	/// <summary>
	/// 呼ばれると通知の非表示を開始する
	/// </summary>
	public void HideAlert(bool isAnimate)
	{
		interrupted = true;

		if (isAnimate)
		{
			StartHideAlert ();
		} else {

			// Hides at once by zeroing alpha and clearing the text; no tween runs.
			txtMessage.color = new Color (txtMessage.color.r, txtMessage.color.g, txtMessage.color.b, 0f);
			txtShadow.color = new Color (txtShadow.color.r, txtShadow.color.g, txtShadow.color.b, 0f);
			txtMessage.text =string.Empty;
			txtShadow.text = string.Empty;
		}
	}

	/// <summary>
	/// 表示テキストの更新を行う
	/// </summary>
	/// <returns>The message.</returns>
	/// <param name="message">Message.</param>
	public void UpdateMessage(string message)
	{
		// Both texts get the same string, so the shadow stays matched.
		txtMessage.text =  txtShadow.text = message;
	}
}
}
