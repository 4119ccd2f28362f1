/*
 * Fills one quest's status row from a QuestModel: category image, progress bar, time limit text
 * and its color, name and percent text. The static helpers add a line break to a quest name, and
 * only quests whose kind is "punyu" get it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;
using Selririx.Pocoran.Models;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// クエスト画面のクエストステータス表示
    /// </summary>
    public class QuestStateController : UIMonoBehaviour
    {
        /// <summary> カテゴリ画像 </summary>
        public ImageSelector imgCategory;
        /// <summary> 達成度合いを示すゲージ </summary>
        public UICustomSlider sliderPercent;
        /// <summary> 制限時間 </summary>
        public TextColorSelector txtLimit;
        /// <summary> クエスト名 </summary>
        public Text txtName;
        /// <summary> 数値表示 </summary>
        public Text txtPercent;

        /// <summary>
        /// クエスト情報を表示
        /// </summary>
        public void Init( QuestModel info )
        {
            // カテゴリ(残りの日数が一定以下)
            imgCategory.Set( info.GetCategoryIndex(), true );
            // 進捗バー
            sliderPercent.HorizontalValue = info.GetPercent();
            // 制限時間
            txtLimit.Target.text = info.GetEndString();
            // The category index picks both the category image and the limit text's color, so the
            // two always agree.
            txtLimit.SetColor( info.GetCategoryIndex() );
            // クエスト名
            txtName.text = info.GetName();
            // 達成度 現状%表示
            txtPercent.text = info.GetPercentText();
        }

        /// <summary>
        /// クエストの文字に改行を入れる
        /// </summary>
        /// <param name="info"> クエスト情報 </param>
        public void InsertNewLineToName( QuestModel info )
        {
            // Replaces the name set by Init with the version that has a line break.
            txtName.text = GetInsertNewLineToNamePunyu( info );
        }

        /// <summary>
        /// クエスト名の文字に改行を入れた文字列を取得(finished)
        /// </summary>
        /// <param name="name"> クエスト名 </param>
        public static string GetInsertNewLineToName( string name )
        {
            StringBuilder builder = new StringBuilder( 64 );
            // The name is split at "個" first. For example, "X10個Y" becomes "X10個", a line break,
            // then "Y", keeping the separator at the end of the first line.
            string[] split = name.Split( new string[] { "個" }, StringSplitOptions.None );
            if( split.Length > 1 ) {
                builder.Append( split[ 0 ] );
                builder.Append( "個" );
                builder.Append( Environment.NewLine );
                builder.Append( split[ 1 ] );

            } else {
                // Tried only when there is no "個". The name is split after "を" in the same way.
                split = name.Split( new string[] { "を" }, StringSplitOptions.None );
                if( split.Length > 1 ) {
                    builder.Append( split[ 0 ] );
                    builder.Append( "を" );
                    builder.Append( Environment.NewLine );
                    builder.Append( split[ 1 ] );
                }
            }

            // If neither separator was found, the builder is still empty and the name comes back
            // unchanged.
            if( builder.Length > 0 ) {
                return builder.ToString();
            } else {
                return name;
            }
        }

        /// <summary>
        /// クエスト名の文字に改行を入れた文字列を取得(finished)
        /// </summary>
        /// <param name="info"> クエスト情報 </param>
        public static string GetInsertNewLineToNamePunyu( QuestModel info )
        {
            // Every other kind returns the plain name.
            if( info.kind == "punyu" ) {
                // プニュー系のクエストは特殊
                return GetInsertNewLineToName( info.GetName() );
            }

            return info.GetName();
        }
    }
}
