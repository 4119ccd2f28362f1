/*
 * Builds one line of the welcome quest explanation list. It writes the quest number as a
 * full-width digit, then the quest name, then the name and amount of the first reward. The number
 * also picks the text color.
 */
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// 解説セルのコントローラー
    /// </summary>
    public class WelcomeQuestAboutCellController : Selririx.Framework.UIMonoBehaviour
    {
        /// <summary> テキストのグループ </summary>
        public TextColorSelector text;

        /// <summary>
        /// 初期化
        /// </summary>
        public void SetInfo( QuestModel info )
        {
            string message = string.Empty;
            int num = info.GetQuestNumber();
            //「${数値}…${クエスト名} 特典:${報酬名} ${クエスト報酬量}点」
            message += GetJapaneseNumber( num ) + "…" + info.GetName() + "\n    特典:";
            // Uses only the first reward, so the quest must have at least one.
            QuestModel.Present p = info.GetPresents()[ 0 ];
            message += p.GetName() + " " + p.quantity + "点";
            text.Target.text = message;
            // The color index is the number minus one, so quest 1 uses color 0.
            text.SetColor( num - 1 );
        }

        /// <summary>
        /// 数値を文字に変換(本当はフォント変更で対応できる)
        /// </summary>
        private string GetJapaneseNumber( int num )
        {
            // Only 0 to 9 have a full-width digit; any other number gives an empty string, so the
            // line starts with "…".
            switch( num ) {
                case 0:
                    return "０";
                case 1:
                    return "１";
                case 2:
                    return "２";
                case 3:
                    return "３";
                case 4:
                    return "４";
                case 5:
                    return "５";
                case 6:
                    return "６";
                case 7:
                    return "７";
                case 8:
                    return "８";
                case 9:
                    return "９";
                default:
                    return string.Empty;
            }
        }
    }
}
