using DG.Tweening;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers
{
    /// <summary>
    /// Class for RoomNameplate
    /// </summary>
    public class RoomNameplate : MonoBehaviour
    {
        /// <summary>
        /// かんばんのテキスト
        /// </summary>
        public Text text;

        /// <summary>
        /// かんばんを初期化する
        /// </summary>
        /// <param name='userProfile'>ユーザプロフィール</param>
        public void Initialize(UserProfile userProfile)
        {
            // Shows the profile name followed by "の部屋" ("'s room"); userProfile and the text field
            // must be non-null, or this throws.
            this.text.text = userProfile.GetName() + "の部屋";
        }
    }
}
