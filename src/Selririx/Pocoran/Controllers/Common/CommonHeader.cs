/*
 * Shared screen header that shows the player's diamond count and wires a back button and a
 * diamond-purchase button. Awake shows the stored count if status data is already there, and Init
 * fetches it only when Awake could not. Init gives both buttons the same availability check and
 * also stores the back action so that Update can run it from the Escape key. The stored action is
 * dropped after it runs once. Refresh loads the data managers if needed before it reads the count.
 */
using System;
using System.Collections;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common
{
  /// <summary>
  /// 共通ヘッダー.
  /// </summary>
  public class CommonHeader : UIMonoBehaviour
  {
    #region Public variables.

    /// <summary>
    /// タイトル画像.
    /// </summary>
    public Image imgTitle;

    /// <summary>
    /// タイトルバー画像.
    /// </summary>
    public Image imgTitleBar;

    /// <summary>
    /// 戻るボタン.
    /// </summary>
    public UICommonButton btnBack;

    /// <summary>
    /// ダイヤ追加ボタン.
    /// </summary>
    public UICommonButton btnDiamond;

    /// <summary>
    /// ダイヤ数テキスト.
    /// </summary>
    public Text diamondValue;

    #endregion

    #region Private variables.

    /// <summary>
    /// Set by Awake when a count was shown, so Init can skip the coroutine refresh.
    /// </summary>
    private bool isDiamondTextInitialized;

    /// <summary>
    /// Back action and its check, kept for the Escape key; Update clears both once the action runs,
    /// so the key works once per Init.
    /// </summary>
    private Action actionBackButton = null;
    private Func<bool> funcBackTerm = null;
    #endregion

    #region MonoBehaviour functions

    private void Awake()
    {
      var userData = ApplicationMonoBehaviour<UserDataManager>.Instance.GetStatus();
      if ( userData != null )
      {
        // デフォルトで何かしらの数を表示しておく
        diamondValue.text = userData.diamond.ToString();
        isDiamondTextInitialized = true;
      }
    }

    private void Update()
    {
      if ( CheckBackButton( actionBackButton, funcBackTerm ) )
      {
        actionBackButton = null;
        funcBackTerm = null;
      }
    }

    /// <summary>
    /// Runs action only when it is set, Escape went down this frame, neither the gacha tutorial nor
    /// the field tutorial is active, and term is absent or returns true; returns whether it ran.
    /// </summary>
    public static bool CheckBackButton( Action action, Func<bool> term = null )
    {
      if ( action != null == true && UnityEngine.Input.GetKeyDown( UnityEngine.KeyCode.Escape ) == true && Manager.Tutorial.IsNewGachaTutorial() == false && Manager.Tutorial.IsNewFieldTutorial() == false )
      {
        if ( term == null == true || term() == true )
        {
          action();
          return true;
        }
      }
      return false;
    }
    #endregion

    #region Public functions.

    /// <summary>
    /// 初期化処理.
    /// </summary>
    /// <param name="backButtonAction">戻るボタン押下時の処理.</param>
    /// <param name="term">戻るボタン押下可能かの判定用デリゲート.</param>
    public void Init( Action backButtonAction, Func<bool> term )
    {
      btnBack.SetAction( ( UICommonButton _ ) =>
      {
        if ( backButtonAction != null == true )
        {
          backButtonAction();
        }
      }, term );

      actionBackButton = backButtonAction;
      funcBackTerm = term;

      btnDiamond.SetAction( _ =>
      {
        // Refresh is handed to the purchase popup as its callback for redrawing the count.
        SingletonMonoBehaviour<Manager.PurchaseManager>.Instance.ShowStartPurchasePopup( Refresh );
      }, term );
      if ( !isDiamondTextInitialized )
      {
        Refresh();
      }
    }

    /// <summary>
    /// Spriteだけセットする
    /// </summary>
    /// <param name="titleSprite"></param>
    /// <param name="barSprite"></param>
    public void SetSprite( UnityEngine.Sprite titleSprite, UnityEngine.Sprite barSprite )
    {
      imgTitle.sprite = titleSprite;
      imgTitleBar.sprite = barSprite;
    }

    /// <summary>
    /// ダイヤ数表示を更新.
    /// </summary>
    public void Refresh()
    {
      StartCoroutine( InnerRefresh() );
    }

    #endregion

    #region Private functions.

    private IEnumerator InnerRefresh()
    {
      // If the data managers are not ready, this starts their initialization, waits one frame at a
      // time until they are done, then refreshes them before it reads the diamond value.
      if ( !Brains.Support.CheckDataManagersInit() )
      {
        SingletonMonoBehaviour<Brains.Support>.Instance.InitDataManagers();
        while ( !Brains.Support.CheckDataManagersInit() )
        {
          yield return null;
        }
        Brains.Support.RefreshDataManagers();
      }
      // ダイヤ情報の更新.
      this.diamondValue.text = ( (int)ApplicationMonoBehaviour<UserDataManager>.Instance.GetStatus().diamond ).ToString();
    }

    /// <summary>
    /// 各プロパティのDispose.
    /// </summary>
    public void Dispose()
    {
      btnBack.Dispose();
      btnDiamond.Dispose();
    }

    /// <summary>
    /// 各プロパティの実体参照を削除.
    /// </summary>
    public void ReleaseImages()
    {
      btnBack.ReleaseImages();
      btnDiamond.ReleaseImages();

      // Sprites and image references are cleared here, so SetSprite must not be called after this,
      // including after OnDestroy.
      if ( imgTitle != null )
      {
        imgTitle.sprite = null;
        imgTitle = null;
      }
      if ( imgTitleBar != null )
      {
        imgTitleBar.sprite = null;
        imgTitleBar = null;
      }
    }

    void OnDestroy()
    {
      this.ReleaseImages();
    }

    #endregion
  }
}
