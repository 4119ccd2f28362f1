using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Dao;
using UnityEngine;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Controllers
{
    /// <summary>
    /// Class for UserVisitController
    /// </summary>
    public class UserVisitController : Selririx.Framework.CustomMonoBehaviour
    {
    }
}
