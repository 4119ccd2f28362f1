/*
 * A task object controller with no members of its own, so its behaviour comes from
 * TaskObjectBaseController.
 */
using UnityEngine;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers.Outing;
using UniRx;



using Selririx.Pocoran.Controller;
using Selririx.Framework;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controllers
{
    public class OutingSwitchController : TaskObjectBaseController
    {
    }
}
