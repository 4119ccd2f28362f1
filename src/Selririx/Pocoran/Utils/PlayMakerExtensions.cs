using HutongGames.PlayMaker;

namespace Selririx.Pocoran.Utils {
	/// <summary>
	/// Event and state names are plain strings that must match the FSM's own names exactly, case
	/// included. Renaming either side breaks the link with no compile error.
	/// </summary>
	internal static class PlayMakerExtensions {

		/// <summary>
		/// Goイベント
		/// </summary>
		/// <param name="fsm"></param>
		public static void GoNext (this PlayMakerFSM fsm) {
			fsm.SendEvent("GO_NEXT");
		}

		/// <summary>
		/// Positiveイベント
		/// </summary>
		/// <param name="fsm"></param>
		public static void Positive (this PlayMakerFSM fsm) {
			fsm.SendEvent("POSITIVE");
		}
		/// <summary>
		/// Negativeイベント
		/// </summary>
		/// <param name="fsm"></param>
		public static void Negative (this PlayMakerFSM fsm) {
			fsm.SendEvent("NEGATIVE");
		}
		/// <summary>
		/// Idleイベント
		/// </summary>
		/// <param name="fsm"></param>
		public static void Idle (this PlayMakerFSM fsm) {
			fsm.SendEvent("IDLE");
		}
		/// <summary>
		/// TapItemイベント
		/// </summary>
		/// <param name="fsm"></param>
		public static void TapItem (this PlayMakerFSM fsm) {
			fsm.SendEvent("TAP_ITEM");
		}

		/// <summary>
		/// Idleを送ってStateを戻す
		/// </summary>
		/// <param name="fsm"></param>
		public static void GoIdle (this PlayMakerFSM fsm) {
			// Sends the same IDLE event as Idle, so the two calls behave identically.
			fsm.SendEvent("IDLE");
		}

		/// <summary>
		/// Idleステートかどうか
		/// </summary>
		/// <returns><c>true</c> if this instance is idle the specified fsm; otherwise, <c>false</c>.</returns>
		/// <param name="fsm">Fsm.</param>
		public static bool IsIdle (this PlayMakerFSM fsm) {
			// State names are compared case-sensitively and are spelled differently from the event
			// names, for example the state "Idle" against the event "IDLE".
			return fsm.ActiveStateName == "Idle";
		}

		/// <summary>
		/// Waitステートかどうか
		/// </summary>
		/// <returns><c>true</c> if this instance is wait the specified fsm; otherwise, <c>false</c>.</returns>
		/// <param name="fsm">Fsm.</param>
		public static bool IsWait (this PlayMakerFSM fsm) {
			return fsm.ActiveStateName == "Wait";
		}

		/// <summary>
		/// Busyステートかどうか
		/// </summary>
		/// <returns><c>true</c> if this instance is busy the specified fsm; otherwise, <c>false</c>.</returns>
		/// <param name="fsm">Fsm.</param>
		public static bool IsBusy (this PlayMakerFSM fsm) {
			return fsm.ActiveStateName == "Busy";
		}

		/// <summary>
		/// Readyイベント
		/// </summary>
		/// <param name="fsm"></param>
		public static void GoReady(this PlayMakerFSM fsm) {
			fsm.SendEvent("READY");
		}

		/// <summary>
		/// Waitイベント
		/// </summary>
		/// <param name="fsm"></param>
		public static void GoWait (this PlayMakerFSM fsm) {
			fsm.SendEvent("WAIT");
		}

		/// <summary>
		/// Busyイベント
		/// </summary>
		/// <param name="fsm"></param>
		public static void GoBusy(this PlayMakerFSM fsm) {
			fsm.SendEvent("BUSY");
		}

	}

}
