/*
 * Empty serializable body for the reply to an outfit-album lock.
 */
namespace Selririx.Pocoran.Model
{
  using System;

  [Serializable]
  public class OutfitAlbumLockResponse
  {
    public OutfitAlbumLockResponse()
    {
    }
  }
}
