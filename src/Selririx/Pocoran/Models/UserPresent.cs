/*
 * One gift in the user's present box, typed by its kind string. JSON maps the dates to DateTime
 * properties, while Unity serialization keeps them in private strings that the callbacks convert
 * through ValueUtils. Item presents load their master data lazily from ServerMasterManager. The
 * display helpers derive the name, newness and expiry checks from these fields.
 */
using System;
using UnityEngine;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Models
{
    [Serializable]
public class UserPresent : ISerializationCallbackReceiver
{
    /// <summary>
    /// Values compared against kind; only diamond, candy and item have checks in this class.
    /// </summary>
    public const string TypeDiamond = "diamond";
    public const string TypeCandy = "candy";
    public const string TypeItem = "item";
    public const string TypeAvatar = "avatar";
    public const string TypeInterior = "interior";
    public const string TypeTicket = "ticket";

    public long id;
    public string kind;
    public long itemId;
    public long point;
    public string description;
    [SerializeField]
    private string distributedAt;
    [SerializeField]
    private string expiredAt;


    [JsonFx.Json.JsonName("distributedAt")]
    public DateTime DistributedAt
    {
        get;
        set;
    }

    /// <summary>
    /// Null means the present never expires.
    /// </summary>
    [JsonFx.Json.JsonName("expiredAt")]
    public DateTime? ExpiredAt
    {
        get;
        set;
    }

    /// <summary>
    /// Cached after the first successful lookup; stays null for kinds other than item.
    /// </summary>
    ItemModel master;
    /// <summary>
    /// A plain flag, read and written only through GetStatus and SetStatus.
    /// </summary>
    bool status;

    public bool IsDiamond()
    {
        return kind == TypeDiamond;
    }
    public bool IsCandy()
    {
        return kind == TypeCandy;
    }
    public bool IsItem()
    {
        return kind == TypeItem;
    }

    public long GetPresentId()
    {
        return id;
    }
    public long GetItemId()
    {
        return itemId;
    }
    public bool GetStatus()
    {
        return status;
    }
    public void SetStatus(bool value)
    {
        this.status = value;
    }

    /// <summary>
    /// アイテムのマスター情報（Item以外はnull）
    /// </summary>
    /// <returns></returns>
    public ItemModel GetMasterData()
    {
        // A null lookup result is not cached, so the lookup is retried on the next call.
        if (this.master == null && IsItem())
        {
            this.master = ServerMasterManager.Instance.GetItemModel(itemId);

        }
        return this.master;
    }

    public string GetName()
    {
        if (IsDiamond())
        {
            return "ダイヤ";
        }
        if (IsCandy())
        {
            return "キャンディ";
        }
        // Other kinds use the item master name; kinds without master data, such as avatar or
        // ticket, give an empty string.
        ItemModel data = GetMasterData();
        return data != null ? data.name : string.Empty;
    }

    /// <summary>
    /// ダイヤ、キャンディの場合は個数が返ってくるので注意
    /// </summary>
    /// <returns></returns>
    public long GetAmount()
    {
        return point;
    }

    public string GetDescription()
    {
        return description;
    }
    public DateTime GetDistributedAt()
    {
        return this.DistributedAt;
    }
    public bool IsNewPresent()
    {
        // A present is new when it was distributed strictly after the time stored under the
        // Present key in BrowsStatusManager.
        return BrowsStatusManager.Instance.Get(BrowsStatusManager.Key.Present) < this.GetDistributedAt();
    }
    public bool IsPeriod(DateTime now)
    {
        // A present with an expiry is valid only while ExpiredAt is strictly later than now.
        return Indifinite ?
            true :
            ExpiredAt.Value > now;
    }
    public bool Indifinite
    {
        get
        {
            return !ExpiredAt.HasValue;
        }
    }

    public virtual void OnBeforeSerialize()
    {
        expiredAt = ValueUtils.DateTimeToString(ExpiredAt);
        distributedAt = ValueUtils.DateTimeToString(DistributedAt);
    }
    public virtual void OnAfterDeserialize()
    {
        // An empty expiredAt becomes null, which makes the present indefinite; an empty
        // distributedAt becomes DateTime.MinValue.
        ExpiredAt = ValueUtils.ParseDateTimeOpt(expiredAt);
        DistributedAt = ValueUtils.ParseDateTime(distributedAt);
    }
}
}
