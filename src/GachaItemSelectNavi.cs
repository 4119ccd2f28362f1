/*
 * Runs a one-time tutorial hint over the gacha item selection screen. Init finds the shared UI
 * under the root "Main" object and turns the scroll off. It then dims and blocks taps across the
 * layout, except for the header, the ticket area and the first item of the container's first line.
 * ShowNaviPunyu types two messages in sequence, then restores the layout and destroys this object,
 * and OnDestroy turns the scroll back on. The PlayerPrefs flag under checkKey is written as soon
 * as the sequence starts, so the hint shows at most once per device even if it is cut short.
 */
using UnityEngine;
using Selririx.Pocoran.Manager;
using DG.Tweening;
using UnityEngine.UI;
using Selririx.Pocoran.Controller;
using System;
using Selririx.Framework;
using Selririx.Pocoran.Utils;
using UnityEngine.SceneManagement;
using UniLinq;

public class GachaItemSelectNavi : CustomMonoBehaviour
{
    public GameObject naviPunyu;
    Transform header;
    Transform layout;
    Transform viewport;
    ScrollRect gachaItemScroll;
    /// <summary>
    /// PlayerPrefs key whose presence marks the hint as already shown; the stored value itself is
    /// never read.
    /// </summary>
    String checkKey = "ItemTapNaviEnd";

    void Awake()
    {
        naviPunyu.SetActive(false);
    }

    public void Init(TabLineItemContainerController itemContainer)
    {
        var scene = SceneManager.GetActiveScene();
        // First() throws if the active scene has no root object named "Main".
        Transform main = scene.GetRootGameObjects().Where(g => g.name == "Main").First().transform;
        layout = main.FindChild("CommonCanvas/UICanvas/Low/Panel/Layout");
        header = layout.FindChild("CommonHeader");

        var items = layout.FindChild("LineItemContainerHorizontal");
        viewport = items.FindChild("Viewport");

        var gachaTicket = layout.FindChild("GachaTicket");
        gachaItemScroll = items.GetComponent<ScrollRect>();
        // Turned off so the list cannot scroll away from the highlighted item; OnDestroy turns it
        // back on.
        gachaItemScroll.enabled = false;

        // Order matters: the whole layout is switched off first, then the header, ticket and first
        // item are switched back on, leaving only those tappable.
        Tutorial.SetRaycastAndColor(false, layout);
        Tutorial.SetRaycastAndColor(true, header);
        Tutorial.SetRaycastAndColor(true, gachaTicket);
        var item = itemContainer.GetLine(0).GetItem(0);
        Tutorial.SetRaycastAndColor(true, item.transform);
    }

    public void ShowNaviPunyu()
    {
        if (!PlayerPrefs.HasKey(checkKey))
        {
            naviPunyu.SetActive(true);
            string firstMessage = "もう１度タップすると試着したアイテムが外せます。";
            Text messageText = naviPunyu.GetComponentInChildren<Text>();
            messageText.text = string.Empty;
            messageText.DOKill();
            // Typing takes 1 second, then a 1 second pause, then the second message types over 0.8
            // seconds, and after another second the layout is restored and this object destroyed,
            // about 3.8 seconds in total.
            messageText.DOText(firstMessage, 1f).OnComplete(() =>
            {
                Selririx.Pocoran.Utils.CoroutineCommon.WaitForSeconds(1f, () =>
                 {
                     messageText.text = string.Empty;
                     messageText.DOKill();
                     messageText.DOText("それでは、ガチャを回してみましょう", 0.8f).OnComplete(() =>
                     {
                         Selririx.Pocoran.Utils.CoroutineCommon.WaitForSeconds(1f, () =>
                         {
                             Tutorial.SetRaycastAndColor(true, layout);
                             Destroy(gameObject);
                         });
                     });
                 });
            });
            // Saved at once, before any of the tweens finish.
            PlayerPrefs.SetInt(checkKey, 1);
            PlayerPrefs.Save();
        }
    }

    void OnDestroy()
    {
        // gachaItemScroll is assigned only in Init, so this relies on Init having run before the
        // object is destroyed.
        if (!gachaItemScroll.enabled)
        {
            gachaItemScroll.enabled = true;
        }
    }
}
