/*
 * Empty serializable body for the reply to an outfit-album delete.
 */
namespace Selririx.Pocoran.Model
{
  using System;

  [Serializable]
  public class OutfitAlbumDeleteResponse
  {
    public OutfitAlbumDeleteResponse()
    {
    }
  }
}
