/*
 * Guides the player to the item button after a gacha. Start leaves only the bottom menu's item
 * button and the finger pointer active on the shared canvas. Show then looks through the gacha
 * results for avatar or interior items and types a matching message. It also records the item
 * guide as finished in PlayerPrefs. Finally it adds a beginner_navi argument to the menu's item
 * button, so pressing it passes on which kind was found.
 */
using DG.Tweening;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ItemButtonNaviController : MonoBehaviour {
	private RectTransform uiCanvasHighPanel;
	public RectTransform fingerNavi;

	public Text message;



	// Use this for initialization
	void Start () {
		var scene = SceneManager.GetActiveScene();

		var canvas = scene.GetRootGameObjects ().Where (g => g.name == "CommonCanvas").First().transform;

		var menu = canvas.FindChild ("UICanvas/Low/Panel/SingleBottomMenu/Container");
		var container = menu.FindChild ("MainMenu/Item");

		Tutorial.SetRaycastAndColor (false, canvas);
		Tutorial.SetRaycastAndColor (true, container);
		Tutorial.SetRaycastAndColor (true, fingerNavi);


	}

	public void Show(GachaHistory[] histories, SingleBottomMenu menu) {

		bool isAvatar = false;
		bool isInterior = false;

		// Avatar wins over interior: the loop stops at the first avatar, but an interior only sets
		// a flag and the scan goes on. For kinds [Interior, Avatar], both flags end up true and
		// the avatar branch is taken.
		foreach (GachaHistory history in histories) {
			if (history.GetKind () == GachaHistory.GachaKind.Avatar) {
				isAvatar = true;
				break;
			} else if (history.GetKind () == GachaHistory.GachaKind.Interior) {
				isInterior = true;
			}
		}
			
		string value = null;
		string text = null;
		// If no result is avatar or interior, value and text both stay null, and those nulls are
		// what get typed and sent.
		if (isAvatar) {
			value = "avatar";
			text = "ガチャでステキなアイテムがゲットできましたね。\nさっそくお着がえをしに行きましょう。";
		} else if (isInterior) {
			value = "interior";
			text = "ガチャでステキなアイテムがゲットできましたね。\nさっそく模様替えをしに行きましょう。";
		}

		message.text = string.Empty;

		// Stops any typing tween still running on the message so the new one starts from the empty
		// text.
		message.DOKill();
		message.DOText (text, 1.5f);

        // Start switched off the whole canvas, so the message's parent panel has to be switched
        // back on here.
        Tutorial.SetRaycastAndColor(true, message.transform.parent);

        PlayerPrefs.SetString(SaveKeys.ItemGuidKey, "FINISH");
		menu.btnItem.args.Add (new UINoticeButton.KeyAndValue () {
			send = UINoticeButton.KeyAndValue.Send.STRING,
			key = "beginner_navi",
			valueString = value,
		});

  }
}
