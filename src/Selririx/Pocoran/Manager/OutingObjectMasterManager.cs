/*
 * Builds an id-to-FieldObject map from the server master data and answers lookups on it.
 * Initialize must run before GetFieldObject can return anything other than null.
 */
using System.Collections.Generic;
using UnityEngine;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Managers;
using Selririx.Framework;
using Selririx.Pocoran.Utils;
using UniRx;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Triggers;

namespace Selririx.Pocoran.Manager
{
  public class OutingObjectMasterManager : SingletonMonoBehaviour<OutingObjectMasterManager>
  {
    private Dictionary<long, FieldObject> fieldObjectMap = new Dictionary<long, FieldObject>();

    public void Initialize()
    {
      ServerMasterManager.Instance.GetFieldObject().ForEach(x => {
        // If an id appears twice in the master data, the later entry overwrites the earlier one.
        fieldObjectMap[x.id] = x;
      });
    }

    public bool Isinit()
    {
      // An empty master list leaves this false even after Initialize has run.
      return fieldObjectMap.Count > 0;
    }

    public FieldObject GetFieldObject(long id)
    {
      if (fieldObjectMap.ContainsKey(id) == false)
      {
        return null;
      }

      return fieldObjectMap[id];
    }
  }
}
