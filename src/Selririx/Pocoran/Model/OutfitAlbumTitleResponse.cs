/*
 * Response body holding only an album title.
 */
namespace Selririx.Pocoran.Model
{
  using System;

  [Serializable]
  public class OutfitAlbumTitleResponse
  {
    public string title;
  }
}
