/*
 * Guides the player through two balloon hints in order. On start the outing balloon is shown, the
 * shop balloon is hidden, and the outing text types itself in over one second. Clicking outing
 * swaps to the shop balloon and types its text. Clicking shopTop saves a PlayerPrefs flag and
 * destroys this object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Selririx.Framework;
//================================================================================
/// <summary>
/// 初回プレイ時に何度でも表示する吹き出しガイドナビのコントローラ
/// </summary>
//================================================================================
public class FirstBalloonNaviController : UIMonoBehaviour {

    public Button outing;
    public Button shopTop;

    public RectTransform outingBalloonNavi;
    public RectTransform shopBalloonNavi;

    void Start()
    {
        // Clearing the script-added listeners first makes the handlers added below the only
        // runtime ones on these buttons.
        outing.onClick.RemoveAllListeners();
        shopTop.onClick.RemoveAllListeners();

        if (!outingBalloonNavi.gameObject.GetActive())
        {
            outingBalloonNavi.gameObject.SetActive(true);
        }

        if (shopBalloonNavi.gameObject.GetActive())
        {
            shopBalloonNavi.gameObject.SetActive(false);
        }

        var textObj = outingBalloonNavi.GetComponentInChildren<Text>();

        textObj.text = string.Empty;
        // Killing any running tween after blanking the text makes typing restart from empty,
        // instead of an older tween writing over it.
        textObj.DOKill();
        textObj.DOText("いろんな人のコーデを見たり、\n一緒に遊べるみんなの広場です。", 1);

        outing.onClick.AddListener(
                () =>{
                  // After this click only the shop balloon is active, so the two hints do not
                  // overlap.
                  outingBalloonNavi.gameObject.SetActive(false);
                  shopBalloonNavi.gameObject.SetActive(true);

                  var shopTextObj = shopBalloonNavi.GetComponentInChildren<Text>();

                  shopTextObj.text = string.Empty;
                  shopTextObj.DOKill();
                  shopTextObj.DOText("自分のコーデアイテムはここでゲット。\n最初は無料でガチャができます。", 1);
                });

        shopTop.onClick.AddListener(() =>
      { 
          //一度実行したらPlayerPrefに値保存して表示しないようにする
          PlayerPrefs.SetString("FINISH_FIRST_BALLOON", "FINISH");
          // Save writes the flag to disk right away instead of waiting for application quit.
          PlayerPrefs.Save();

          Destroy(this.gameObject);
      }
    );

    }

}
