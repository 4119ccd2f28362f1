/*
 * A flower-bed record, keyed by the owned item id, holding the seed, the growing status and three
 * timestamps. Each DateTime has a private string mirror, because Unity's serializer does not store
 * DateTime. The serialization callbacks copy values between each DateTime and its string in both
 * directions, while JSON goes through the public members named by JsonName.
 */
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Util;
using System;
using UnityEngine;

using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
  [Serializable]
  public class FlowerBed : RecordBase, ISerializationCallbackReceiver
  {
    [SQLite4Unity3d.PrimaryKey]
    public long ownedIdentifiedItemId;
    public long seedId;
    public string growingStatus;

    [SerializeField]
    private string startAt;
    [JsonFx.Json.JsonName("startAt")]
    public DateTime StartAt;

    [SerializeField]
    private string estimatedAt;
    [JsonFx.Json.JsonName("estimatedAt")]
    public DateTime EstimatedAt { get; set; }

    [SerializeField]
    private string now;
    [JsonFx.Json.JsonName("now")]
    public DateTime Now { get; set; }

    public bool IsEstimated(DateTime now)
    {
      // Inclusive, so a bed counts as estimated at the exact EstimatedAt moment.
      return now >= this.EstimatedAt;
    }

    public virtual void OnBeforeSerialize()
    {
      startAt = ValueUtils.DateTimeToString(StartAt);
      estimatedAt = ValueUtils.DateTimeToString(EstimatedAt);
      this.now = ValueUtils.DateTimeToString(Now);
    }

    public virtual void OnAfterDeserialize()
    {
      // Empty or missing strings become DateTime.MinValue; other text goes through DateTime.Parse.
      StartAt = ValueUtils.ParseDateTime(this.startAt);
      EstimatedAt = ValueUtils.ParseDateTime(this.estimatedAt);
      Now = ValueUtils.ParseDateTime(this.now);
    }
  }
}
