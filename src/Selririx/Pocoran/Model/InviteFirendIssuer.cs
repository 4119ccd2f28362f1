/*
 * Two plain data holders: an invite issuer with its action URL, and three flags for last-modified
 * information.
 */
namespace Selririx.Pocoran.Model
{
    using Selririx.Pocoran.Dao;
    using Selririx.Pocoran.Models;

    public class InviteFriendIssuer
    {
        public string issuer;
        public string actionUrl;
    }

    public class LastModifiedInformation
    {
        public bool pending;
        public bool activity;
        public bool approved;
    }

}
