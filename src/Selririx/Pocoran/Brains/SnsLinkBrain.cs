/*
 * At Awake, wires the facebookLink button so a press opens a fixed external web page through
 * Application.OpenURL; the second callback given to SetAction always returns true.
 */
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Brains
{
    public class SnsLinkBrain : SingletonMonoBehaviour<SnsLinkBrain>
    {
        public UIImageButton facebookLink;

        protected override void Awake()
        {
            facebookLink.SetAction((btn) =>
            {
                Application.OpenURL("http://sns-web-test.example");
            }, ()=> { return true; });
        }
    }
   
}
