/*
 * Holds token fields under their snake_case wire names, plus a private start time that
 * SetStartTime fills from Time.realtimeSinceStartup.
 */
using Selririx.Pocoran.Managers;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
    [System.Serializable]
    public class GetAccessTokenResponse
    {
        public string refresh_token;

        public long expires_in;

        public string access_token;

        public string token_type;

        float second;

        /// <summary>
        /// Stores the seconds since application start, which are real time and not scaled game
        /// time.
        /// </summary>
        public void SetStartTime()
        {
            second = Time.realtimeSinceStartup;
        }

        public bool Alive()
        {
            return true;
        }
    }
}
