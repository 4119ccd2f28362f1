/*
 * Requests an availability status through one shared static instance. Send stores the task type on
 * Instance and then calls Download, and the endpoint getter maps that type to a path. Only
 * Labyrinth has a path; any other type yields the literal string "NotFound".
 */
using System;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controller;

namespace Selririx.Pocoran.Dao
{
    /// <summary>
    /// Dao for availability status
    /// </summary>
    public class AvailabilityStatusDao : DaoBase<AvailabilityStatusResponse>
    {
        public static readonly AvailabilityStatusDao Instance = new AvailabilityStatusDao();

        /// <summary>
        /// Set by SendRequest before each Download, and read by the switch in ApiEndpointUrl, so it
        /// holds the type of the most recent Send.
        /// </summary>
        TaskAvailabilityType type;

        protected override string ApiEndpointUrl
        {
            get
            {
                switch (type)
                {
                    case TaskAvailabilityType.Labyrinth:
                        return "/api/users/@me/maze/availability/status";
                    default:
                        break;
                }
                return "NotFound";
            }
        }
        public override bool ReqireAuthorization
        {
            get { return true; }
        }

        public static void Send(TaskAvailabilityType type, Action<AvailabilityStatusResponse> onNext = null, Action<Exception> onError = null)
        {
            Instance.SendRequest(type, onNext, onError);
        }

        private void SendRequest(TaskAvailabilityType type, Action<AvailabilityStatusResponse> onNext = null, Action<Exception> onError = null)
        {
            this.type = type;
            Download(onNext, onError);
        }
    }
}
