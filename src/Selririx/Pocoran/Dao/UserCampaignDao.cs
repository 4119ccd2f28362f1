/*
 * Declares the signed-in user's campaign endpoint, parsed as UserCampaign; authorization, method
 * and the other settings are DaoBase's defaults.
 */
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UnityEngine;

namespace Selririx.Pocoran
{
    namespace Dao
    {
        public class UserCampaignDao : DaoBase<UserCampaign>
        {
            protected override string ApiEndpointUrl
            {
                get
                {
                    return "api/users/@me/campaign";
                }
            }
        }
    }
}
