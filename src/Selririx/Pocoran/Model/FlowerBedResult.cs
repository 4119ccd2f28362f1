/*
 * Carries one bed's server result together with anything obtained from it. ExecuteList refreshes
 * the bed display for every result first and then grants each result's items. GainItems adds the
 * commodity and the item archive to owned items and queues a story trigger for the commodity.
 */
namespace Selririx.Pocoran.Model
{
  using Selririx.Framework;
  using Selririx.Pocoran.Manager;
  using Selririx.Pocoran.Managers;
  using Selririx.Pocoran.Models;
  using System;

  [Serializable]
  public class FlowerBedResult
  {
    public FlowerBed flowerBed;
    public OwnedCommodity obtainedCommodity;
    public ItemArchive itemArchive;
    public DateTime estimatedAt;

    public void GainItems()
    {
      if (this.obtainedCommodity != null)
      {
        OwnedItemManager.Instance.GainCommodity(obtainedCommodity);
        bool complete = false;
        // The idle task asks the story manager for key "get:<itemId>". The shared complete flag,
        // set by that callback, is the task's done condition, so the task stays pending until the
        // story step reports back.
        IdleTaskManager.AddAction(delegate()
        {
          TutorialStoryManager.Instance.ReceiveNormalStoryKey("get:" + this.obtainedCommodity.itemId,
            () =>
            {
              complete = true;
            });
        }, () => complete, IdleTaskManager.Priority.Story);
      }
      if (this.itemArchive != null)
      {
        OwnedItemManager.Instance.GainItemArchive(this.itemArchive);
      }
    }

    public static void ExecuteList(System.Collections.Generic.List<FlowerBedResult> result)
    {
      // A single result uses the single-bed overload; an empty list does nothing.
      if (result.Count == 1)
      {
        var flowerBedResult = result[0];

        KadanManager.Instance.RefreshKadan(flowerBedResult.flowerBed);
        flowerBedResult.GainItems();
      }
      else if (result.Count > 1)
      {
        var flowerBedList = new System.Collections.Generic.List<FlowerBed>();
        int count = result.Count;
        for (int i = 0; i < count; i++)
        {
          flowerBedList.Add(result[i].flowerBed);
        }

        // All beds are refreshed in one call before any result's items are granted.
        KadanManager.Instance.RefreshKadan(flowerBedList.ToArray());

        for (int i = 0; i < count; i++)
        {
          result[i].GainItems();
        }
      }
    }
  }
}
