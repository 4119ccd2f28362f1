/*
 * Adds garden-specific setup after the base grid item initialization. For flower beds, in both
 * placed and moveable modes, it waits until a Kadan component exists among the children and then
 * copies the owned item id onto it. Placed houses also get a GardenToRoom component.
 */
using System;

using UnityEngine;

using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Triggers;

namespace Selririx.Pocoran.Controllers
{
    public class GardenController : GridItemController
    {
        public override void InitAsPlacedItem<UserGarden>(UserGarden userGarden, Action<UserGarden> onComplete)
        {
            base.InitAsPlacedItem(userGarden, onComplete);

            // The Kadan child may not exist yet when the base init returns, so the id is assigned
            // from the completion callback once the component is found.
            if (this.master.IsFlowerBed())
            {
                CoroutineCommon.WaitForCondition(() => {
                    return this.gameObject.GetComponentInChildren<Kadan>() != null;
                }, () => {
                    var kadan = this.gameObject.GetComponentInChildren<Kadan>();
                    kadan.ownedItemId = this.gridItem.ownedIdentifiedItemId;
                });
            }

            // Only the placed path adds GardenToRoom; InitAsMoveableItem does not.
            if (this.master.IsHouse())
            {
                this.gameObject.AddComponent<GardenToRoom>();
            }
        }

        public override void InitAsMoveableItem<UserGarden>(UserGarden userGarden, bool edit, Action<UserGarden> onComplete)
        {
            base.InitAsMoveableItem(userGarden, edit, onComplete);

            if (this.master.IsFlowerBed())
            {
                CoroutineCommon.WaitForCondition(() => {
                    return this.gameObject.GetComponentInChildren<Kadan>() != null;
                }, () => {
                    var kadan = this.gameObject.GetComponentInChildren<Kadan>();
                    kadan.ownedItemId = this.gridItem.ownedIdentifiedItemId;
                });
            }
        }
    }
}
