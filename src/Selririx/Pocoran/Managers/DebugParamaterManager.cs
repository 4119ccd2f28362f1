/*
 * Estimates frame rate by counting Update calls and, once half a second or more of real time has
 * passed, turning the count into an fps string.
 */
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Managers
{
	public class DebugParamaterManager : ApplicationMonoBehaviour<DebugParamaterManager>
    {
        public bool show;

		private int frameCount;
		private float prevTime;
		private string result;

        private void Start()
        {
            frameCount = 0;
            prevTime = 0.0f;
        }

        private void Update()
        {
            ++frameCount;

            var totalTime = Time.realtimeSinceStartup - prevTime;
            if (totalTime >= 0.5f)
            {
                // For example, 31 frames over 0.52 s gives about 59.6fps; the float divisor keeps
                // the fraction.
                result = string.Format("{0}fps", frameCount / totalTime);
                this.frameCount = 0;
                this.prevTime = Time.realtimeSinceStartup;
            }
        }
    }
}
