/*
 * Friend-search result record keyed by account id. Only the id and kind are mapped to SQLite; the
 * profile and both thumbnails are marked Ignore and exist only in memory.
 */
using System;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using SQLite4Unity3d;

namespace Selririx.Pocoran.Model
{
  [Serializable]
  public class ProfileWithThumbnail : RecordBase
  {
    [PrimaryKey]
    public long userAccountId;

    /*
     * 友達検索示す情報詰め合わせのみメモリ上で展開、戻り値で投げる.
     * profileの内容は非常にリッチだが、生年月日、生年月日公開設定、自己紹介文、
     * オシャレ度合、プロフィール画像以外は null.
     * thumbnail、maskedThumbnail についても同様
     */
    [Ignore]
    public UserProfileForFriendSqliteOnRequest profile;
    [Ignore]
    public UserAvatarTextureSqliteForThumbOnRequest thumb;
    [Ignore]
    public UserAvatarTextureSqliteForMaskedThumbOnRequest maskedThumb;

    public string kind;
  }
}
