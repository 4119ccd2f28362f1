/*
 * Tracks how many seconds a PlayMaker FSM has spent in its current active state.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Selririx.Pocoran.Other
{
	/// <summary>
	/// State lock data.
	/// </summary>
	[System.Serializable]
	public class StateLockData
	{
		public int index;
		public PlayMakerFSM fsm;
		public float	sec;
		public string  state;
		
		public void Update( float passed_sec )
		{
			// A new or first-seen state restarts the timer at 0, and the time passed in that call
			// is not counted. Example: three calls of 0.5 in one state give 0, 0.5 and 1.0.
			if( string.IsNullOrEmpty(this.state) || this.state != this.fsm.ActiveStateName )
			{
				this.state = this.fsm.ActiveStateName;
				this.sec = 0;
			}
			else
			{
				this.sec += passed_sec;
			}
		}
	}
}
