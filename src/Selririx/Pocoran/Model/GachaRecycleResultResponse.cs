/*
 * Response body carrying the identified prize result of a gacha recycle.
 */
namespace Selririx.Pocoran.Model
{
  using System;

  [Serializable]
  public class GachaRecycleResultResponse
  {
    public GachaIdentifiedPrizeResult identifiedPrizeResult;
  }
}
