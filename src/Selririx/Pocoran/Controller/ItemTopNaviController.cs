/*
 * Points the finger at one button of the item top menu. Init picks BtnInterior for the kind
 * "interior" and BtnFashion for any other kind, including null. It stops the menu from scrolling,
 * then makes only that button and the finger stand out and respond to taps.
 */
using Selririx.Pocoran.Manager;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    public class ItemTopNaviController : MonoBehaviour
    {
        public Transform fingerNavi;

        public void Init(string kind)
        {

            var scene = SceneManager.GetActiveScene();

            var canvas = scene.GetRootGameObjects().Where(g => g.name == "CommonCanvas").First().transform;

            var menu = canvas.FindChild("UICanvas/Low/Panel/ItemMainMenu");
            var container = menu.FindChild("Viewport/Container/MainItemArea");

            string btnName = "BtnFashion";

            // The literal is the receiver, so a null kind is safe here and falls through to
            // BtnFashion.
            if("interior".Equals(kind))
            {
                btnName = "BtnInterior";
                // The interior button sits lower, so the finger's parent moves 250 units down in
                // world position. For example, a y of 600 becomes 350.
                fingerNavi.parent.position = new Vector2(fingerNavi.parent.position.x, fingerNavi.parent.position.y - 250);
            }

            var item = container.FindChild(btnName);

            var scroll = menu.GetComponent<UnityEngine.UI.ScrollRect>();

            scroll.enabled = false;

            Tutorial.SetRaycastAndColor(false, canvas);
            Tutorial.SetRaycastAndColor(true, item);
            Tutorial.SetRaycastAndColor(true, fingerNavi);
        }

    }

}
