/*
 * Declares an empty abstract subclass of CustomMonoBehaviour that adds no fields or behaviour.
 */
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controllers {
    public abstract class TerritoryItemParentControllerBase : CustomMonoBehaviour
    {
    }
}
