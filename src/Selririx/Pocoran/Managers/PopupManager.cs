/*
 * Instantiates popup prefabs and parents them to one of three layers: the global canvas container
 * or a caller-supplied container, the shared overlay canvas, or a popup-overlay canvas newly
 * created for each popup. Each Create method instantiates, attaches, resets local scale and
 * position, and returns the instance for the caller to fill in. Builders for basic, error, info,
 * login bonus, web view and task availability popups sit on top of Create. currentWebView tracks a
 * single web view, closing the old one before a new one opens.
 */
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using System;

namespace Selririx.Pocoran.Managers
{
  public class PopupManager : SingletonMonoBehaviour<PopupManager> {
    /// <summary>
    /// Last container passed to Create; Attach parents to it whenever its own container argument is
    /// non-null.
    /// </summary>
    public RectTransform currentPopupContainer;

    public BasicPopup basicPopupPrefab;
    public BasicPopup basicPopupWithCover;
    public LoginBonusPopupController loginBonusPopupPrefabNormal;
    public LoginBonusPopupController loginBonusPopupPrefabEvent;
    public LoginBonusPopupController loginBonusPopupPrefabBeginner;
    public LoginBonusPopupController loginBonusPopupPrefabWeekly;
    public SimpleImageConfirmPopupController simpleImageConfirmPopupControllerPrefab;

    [SerializeField]
    private Font fontB;
    public Font FontB {
      get {
        return fontB;
      }
    }
    //------------------------------
    // ポップアップ自体
    //------------------------------
    public T Create<T>(T prefab, RectTransform container = null) where T : MonoBehaviour {
      if (container != null) {
        currentPopupContainer = container;
      }
      T obj = Instantiate(prefab);
      Attach(obj, container);
      return obj;
    }

    public void Attach<T>(T obj, RectTransform container = null) where T : MonoBehaviour {
      if (container == null) {
        obj.transform.SetParent(GlobalCanvas.Instance.containerTransform);
      } else {
        obj.transform.SetParent(currentPopupContainer);
      }
      // Scale and position are reset after reparenting so the prefab shows at its authored size,
      // placed at the parent's origin.
      obj.transform.localScale = Vector3.one;
      obj.transform.localPosition = Vector3.zero;
    }

    //------------------------------
    // 一番前に表示するUI
    //------------------------------
    public T CreateOnUIOverlay<T>(T prefab) where T : MonoBehaviour {
      T obj = Instantiate(prefab);
      AttachOnUIOverlay(obj);
      return obj;
    }

    public void AttachOnUIOverlay<T>(T obj) where T : MonoBehaviour {
      OverlayCanvasManager.Instance.SetChild(obj.gameObject);
      obj.transform.localScale = Vector3.one;
      obj.transform.localPosition = Vector3.zero;
      // Only the root object is moved to the "Overlap" layer; child objects keep their own layers.
      obj.gameObject.layer = LayerMask.NameToLayer("Overlap");
    }

    //------------------------------
    // PopupLayerベース
    //------------------------------
    public T CreateOnPopupOverlay<T>(T prefab) where T : PopupOverlayBase {
      T obj = Instantiate(prefab);
      AttachOnPopupOverlay(obj);
      return obj;
    }

    public void AttachOnPopupOverlay<T>(T obj) where T : PopupOverlayBase {
      // Each call builds a new overlay canvas, and the popup keeps a reference to it in
      // overlayPopupCanvasManager.
      OverlayPopupCanvasManager overlayPopupCanvasManager = OverlayPopupCanvasManager.CreateCanvas();
      overlayPopupCanvasManager.SetChild(obj.gameObject);
      obj.transform.localScale = Vector3.one;
      obj.transform.localPosition = Vector3.zero;
      obj.gameObject.layer = LayerMask.NameToLayer("Overlap");

      obj.overlayPopupCanvasManager = overlayPopupCanvasManager;
    }

    //------------------------------
    // 基本的なポップアップ
    //------------------------------
    public BasicPopup CreateBasicPopup(string text, Action closedButtonAction, params BasicPopup.ButtonInfo[] infos) {

      var popup = Create(basicPopupPrefab);
      popup.SetInfo(text, closedButtonAction, infos);

      return popup;
    }

    public BasicPopup CreateBasicCoverPopup(string text, Action closedButtonAction, params BasicPopup.ButtonInfo[] infos){

      var popup = Create(basicPopupWithCover);
      popup.SetInfo(text, closedButtonAction, infos);

      return popup;
    }
    public void ShowErrorPopup(string text, Action onClosedAction){
      BasicPopup popup = null;

      // The close button closes the popup and then runs onClosedAction; popup is captured by
      // reference, so the lambda sees the instance assigned below even though it is null when the
      // lambda is built.
      var buttonInfo = new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CLOSE, () => {
        if (popup != null) {
          popup.Close();
        }
        if (onClosedAction != null) {
          onClosedAction();
        }
      });
      popup = CreateBasicCoverPopup(text, onClosedAction, buttonInfo);
    }

    public void ShowInfoPopup(string text, Action onClosedAction){
      BasicPopup popup = null;

      var buttonInfo = new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CLOSE, () => {
        if (popup != null) {
          popup.Close();
        }
        if (onClosedAction != null) {
          onClosedAction();
        }
      });
      popup = CreateBasicCoverPopup(text, onClosedAction, buttonInfo);
    }

    /// <summary>
    /// When getItemOrdering falls outside 1 to the item count, onClosedAction is called at once and
    /// no popup is made; e.g. with 3 items, ordering 0 or 4 returns null while 1 to 3 go on.
    /// </summary>
    public LoginBonusPopupController CreateLoginBonusPopup(LoginBonusResult info,Action onClosedAction) {
      var items_size = info.loginBonusItems.Count;
      var getItemOrdering = info.getItemOrdering;

      //무조건 한개 이상 받음
      if(getItemOrdering > items_size || getItemOrdering == 0) {
        onClosedAction();
        return null;
      }


      LoginBonusPopupController prefab = null;

      // Prefab precedence is event, then beginner, then weekly, with the normal prefab used when
      // none of these flags is set.
      if (info.IsEvent) {
        prefab = loginBonusPopupPrefabEvent;
      } else if (info.IsBeginner) {
        prefab = loginBonusPopupPrefabBeginner;
      } else if (info.IsWeekly) {
        prefab = loginBonusPopupPrefabWeekly;
      } else {
        prefab = loginBonusPopupPrefabNormal;
      }

      var popup = PopupManager.Instance.Create(prefab);
      popup.SetInfo(info, onClosedAction);

      return popup;
    }

    public WebViewController webViewPrefab;
    //어차피 이 매니저는 씬이 옮겨 지더라도 계속 존재 하니까 단순하게 창을 유지하자
    public WebViewController currentWebView = null;

    public WebViewController CreateWebView(string url, Action onClosedAction)
    {
      // The gameObject check catches a view whose object Unity has already destroyed; a live one
      // is closed through its close button handler before the new one is created, so only one web
      // view is tracked at a time.
      if (currentWebView != null && currentWebView.gameObject != null) {
        currentWebView.OnClickCloseButton ();
        currentWebView = null;
      }
      currentWebView = PopupManager.Instance.Create(webViewPrefab);
      currentWebView.Init(url, onClosedAction);
      return currentWebView;
    }

    public WebViewController CreateWebView(string url, Action onClosedAction, int top, int left, int bottom, int right)
    {
      if (currentWebView != null && currentWebView.gameObject != null) {
        currentWebView.OnClickCloseButton ();
        currentWebView = null;
      }
      currentWebView = PopupManager.Instance.Create(webViewPrefab);
      //이 웹뷰는 사이즈 조정가능하도록
      currentWebView.Init(url, onClosedAction,top,left,bottom,right, false);
      return currentWebView;
    }

    public bool IsWebViewShow {
      get{
        // True while a reference is held; this class clears currentWebView only when replacing it,
        // so the value alone does not show that the view is still open.
        return currentWebView != null;
      }
    }

    [SerializeField]
    TaskAvailabilityPopup taskAvailabilityPopup;

    public TaskAvailabilityPopup CreateTaskAvailabilityPopup(AvailabilityStatusResponse status, Action onClose = null) {
      var popup = PopupManager.Instance.Create(taskAvailabilityPopup);
      popup.Init(status, onClose);
      return popup;
    }
  }
}
