/*
 * Serializable record of one avatar motion: its key, motion name, priority, random-choice rate,
 * loop flag and the attributes an outfit must have for it to apply.
 */
namespace Selririx.Pocoran.Models
{
    using System.Collections.Generic;
    using UnityEngine;

    [System.Serializable]
    public class AvatarMotionMasterData
    {
        public const string DefaultAnimationAttribute = "def";

        public string key;
        public string motion;
        public long priority;
        public int rate;
        public long loop;
        public List<string> attributes;

        public string GetKey()
        {
            return key;
        }

        public string GetMotion()
        {
            return motion;
        }

        /// <summary>
        /// The cast from long to int wraps values outside the int range.
        /// </summary>
        public int GetPriority()
        {
            return (int)priority;
        }

        /// <summary>
        /// Only a stored 1 reads as looping; 0, 2 or any other value gives false.
        /// </summary>
        public bool GetLoop()
        {
            return loop == 1;
        }

        public List<string> GetAttribures()
        {
            return attributes;
        }
    }
}
