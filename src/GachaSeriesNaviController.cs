/*
 * On start, finds the root object named CommonCanvas, stops the bottom button strip from
 * scrolling, and makes only the Gacha button and the finger pointer stand out and respond to taps.
 */
using Selririx.Pocoran.Manager;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GachaSeriesNaviController : MonoBehaviour {
	public Transform fingerNavi;

	// Use this for initialization
	void Start () {
		var scene = SceneManager.GetActiveScene();

		var canvas = scene.GetRootGameObjects ().Where (g => g.name == "CommonCanvas").First().transform;

		var menu = canvas.FindChild ("UICanvas/Low/Panel/Buttons");
		var container = menu.FindChild ("Container");

		var item = container.FindChild ("Gacha");

		var scroll = menu.GetComponent<UnityEngine.UI.ScrollRect> ();

		scroll.enabled = false;

		// The canvas is switched off first and its children switched back on after; the reverse
		// order would switch off the Gacha button and finger again.
		Tutorial.SetRaycastAndColor (false, canvas);
		Tutorial.SetRaycastAndColor (true, item);
		Tutorial.SetRaycastAndColor (true, fingerNavi);

	}
}
