/*
 * Serializable pair of notification flags, both true on a newly constructed instance.
 */
namespace Selririx.Pocoran.Models
{
    using UnityEngine;

    [System.Serializable]
    public class Notification
    {
        public bool game;
        public bool friend;

        public Notification()
        {
            this.game = true;
            this.friend = true;
        }
    }
}
