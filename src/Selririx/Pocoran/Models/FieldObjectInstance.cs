/*
 * Serializable timing state of one field object: its id together with the current, last-action and
 * recast timestamps.
 */
using System;
using UnityEngine;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Models
{
    [Serializable]
    public class FieldObjectInstance
    {
        public long id;
        public DateTime now;
        public DateTime lastActionedAt;
        public DateTime recastAt;
    }
}
