/*
 * Detail record for one outfit album. The compressed image and the outfit are marked Ignore, so
 * the SQLite mapping keeps only the album id; the nested image record is keyed by album id.
 */
using System;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using SQLite4Unity3d;

namespace Selririx.Pocoran.Model
{
  [Serializable]
  public class OutfitAlbumDetialResponse : RecordBase
  {
    [Serializable]
    public class UserOutfitImage : RecordBase
    {
      [PrimaryKey]
      public long outfitAlbumId;
      public string url;
      public string kind;
    }

    public long outfitAlbumId;

    [Ignore]
    public OutfitAlbumDetialResponse.UserOutfitImage compressedImage;
    [Ignore]
    public UserOutfit outfit;
  }
}
