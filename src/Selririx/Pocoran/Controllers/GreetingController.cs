/*
 * An empty MonoBehaviour component that adds no behaviour of its own.
 */
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Models;
using UnityEngine;

namespace Selririx.Pocoran.Controllers
{
    public class GreetingController : MonoBehaviour
    {
    }
}
