/*
 * Watches the scene's PlayMaker FSMs once StartCheck runs: each frame it finds the first FSM whose
 * active state is Busy, Wait or an added name, and logs one warning when that same FSM and state
 * outlasts lockSeconds. Create only clears the checking flag through Instance.
 */
using System.Collections.Generic;
using UnityEngine;
using Selririx.Framework;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// シーンの FSM が確認対象の状態に長く留まっていないか(操作できなくなっていないか)を見張る
	/// </summary>
	public class StateLockChecker : ApplicationMonoBehaviour<StateLockChecker>
	{
		/// <summary>この秒数同じ確認対象の状態に留まったらロックとみなす</summary>
		public float lockSeconds = 60f;

		private static readonly string[] defaultCheckStates = { "Busy", "Wait" };
		private readonly List<string> addedCheckStates = new List<string>();
		private bool isChecking;
		private string lastState;
		private float stateStartTime;
		private bool reported;

		/// <summary>見張り役を用意する(StartCheck まで見張らない)</summary>
		public static void Create()
		{
			Instance.isChecking = false;
		}

		/// <summary>見張りを始める</summary>
		public static void StartCheck()
		{
			Instance.BeginCheck();
		}

		/// <summary>確認対象の状態を足す</summary>
		public void SetCheckStateAdd(string stateName)
		{
			if (!addedCheckStates.Contains(stateName))
			{
				addedCheckStates.Add(stateName);
			}
		}

		/// <summary>足した確認対象の状態を消す</summary>
		public void ClearCheckStateAdd()
		{
			addedCheckStates.Clear();
		}

		private void BeginCheck()
		{
			isChecking = true;
			lastState = null;
			reported = false;
			stateStartTime = Time.realtimeSinceStartup;
		}

		private void Update()
		{
			if (!isChecking) return;
			string state = CurrentCheckedState();
			// Any change of the found FSM and state, including to or from none, restarts the timer
			// and rearms the warning.
			if (state != lastState)
			{
				lastState = state;
				stateStartTime = Time.realtimeSinceStartup;
				reported = false;
				return;
			}
			// Real time is used, so Time.timeScale does not stretch the limit; reported keeps it
			// to one warning per unchanged stretch.
			if (state != null && !reported && Time.realtimeSinceStartup - stateStartTime > lockSeconds)
			{
				reported = true;
				Debug.LogWarning("StateLockChecker: state '" + state + "' has not changed for " + lockSeconds + " seconds");
			}
		}

		/// <summary>シーンの FSM のうち確認対象の状態にあるもの</summary>
		private string CurrentCheckedState()
		{
			// The scene is searched every frame and the first match wins, so when two FSMs are
			// stuck only one is tracked.
			foreach (PlayMakerFSM fsm in FindObjectsOfType<PlayMakerFSM>())
			{
				string state = fsm.ActiveStateName;
				if (System.Array.IndexOf(defaultCheckStates, state) >= 0 || addedCheckStates.Contains(state))
				{
					return fsm.name + ":" + state;
				}
			}
			return null;
		}
	}
}
