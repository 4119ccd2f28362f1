/*
 * Pair of strings holding a service code and a user id.
 */
namespace Selririx.Pocoran.Models
{
    using UnityEngine;

    public class SnsAccount
    {
        public string snsServiceCode;
        public string snsUserId;
    }
}
