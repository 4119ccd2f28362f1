using System;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// フィールド上の配置オブジェクト
    /// </summary>
    [Serializable]
    public class FieldObject
    {
        /// <summary>
        /// アイテムID
        /// </summary>
        public long id;

        /// <summary>
        /// アイテム名
        /// </summary>
        public string name;
		
        /// <summary>
        /// オブジェクトのアセットバンドルID
        /// </summary>
        public string bundleId;
		
        /// <summary>
        /// 配置の種類
        /// animal : 生き物
        /// candy  : キャンディー
        /// expand : 配置枠を増やすアイテム
        /// </summary>
        public string kind;

        /// <summary>
        /// 再配置条件
        /// NONE           そのまま回収
        /// NEED_RECAST    再配置費用を消費して再配置
        /// RECAST_BY_TIME 再配置条件を満たすことで再配置
        /// </summary>
        public Requirement requirement;
		
        /// <summary>
        /// 再配置までに必要な時間 kind : candy でなければ使用しない
        /// </summary>
        public long recastDuration;

        /// <summary>
        /// 再配置タイプ
        /// 再配置までに必要な時間 種類 nullがonce
        /// duration 配置から再配置までの秒数
        /// daily 配置から日本時間の5時を起点にrecastDuration秒数が経過した時間
        /// never いつまでも配置したまま
        /// </summary>
        public string recastType;

        /// <summary>
        /// Kind checks are exact, case-sensitive matches, so a null or unlisted kind makes
        /// IsAnimal, IsCandy and IsExpand all false.
        /// </summary>
        public bool IsAnimal
        {
            get
            {
                return kind == "animal";
            }
        }

        public bool IsCandy
        {
            get
            {
                return kind == "candy";
            }
        }

        public bool IsExpand
        {
            get
            {
                return kind == "expand";
            }
        }

        /// <summary>
        /// A null recastType (once) makes IsRecastDaily, IsRecastDuration and IsRecastNever all
        /// false.
        /// </summary>
        public bool IsRecastDaily
        {
            get
            {
                return recastType == "daily";
            }
        }

        public bool IsRecastDuration
        {
            get
            {
                return recastType == "duration";
            }
        }

        public bool IsRecastNever
        {
            get
            {
                return recastType == "never";
            }
        }

        /// <summary>
        /// アイテムのライフサイクル
        /// animalが代入するとサーバエラーになる
        /// </summary>
        public bool IsRecastable
        {
            get
            {
                // True for any non-animal whose recastType is not "daily", including null,
                // "duration" and "never". A candy with "daily" gives false.
                return !IsAnimal && !IsRecastDaily;
            }
        }
    }
}
