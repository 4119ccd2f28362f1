/*
 * One outfit row in another player's profile. SetInfo keeps the outfit and date for callers and
 * writes the date to the text field.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Model;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common
{
    /// <summary>
    /// 他プレイヤーのプロフィールに並べるコーデ1件. コーデと着替えた日付を表示する
    /// </summary>
    public class OtherPlayerCoordinateColumn : UIMonoBehaviour
    {
        public Text txtDate; //着替えた日付

        public UserOutfitData Outfit { get; private set; }
        public DateTime Date { get; private set; }

        public void SetInfo(UserOutfitData outfit, DateTime date)
        {
            Outfit = outfit;
            Date = date;
            // Year, two-digit month and day; in this format / stands for the current culture's
            // date separator.
            txtDate.text = date.ToString("yyyy/MM/dd");
        }
    }
}
