/*
 * Captures every Unity log message into one of five static lists indexed by LogType, and lets a
 * viewer show one list at a time. Init creates the lists and subscribes to
 * Application.logMessageReceived. Each message is stored with a managed stack trace taken in the
 * handler. SelectLogType points the shared Logs at the chosen list, recolours the tab labels and
 * has the scroll view rebuild from Logs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Selririx.Framework;
using Selririx.Pocoran.Util;
using UnityEngine;
using UnityEngine.UI;
using LogType = UnityEngine.LogType;
using Object = UnityEngine.Object;
using StackTrace = System.Diagnostics.StackTrace;

namespace Selririx.Pocoran.Controllers.Quest {

	public class FieldLogan : MonoBehaviour
	{
		/// <summary>
		/// Refers to one of the lists in FilterLogs, with no copy made; FieldLoganScroll and its
		/// items read through it.
		/// </summary>
		public static List<string> Logs;


		[SerializeField]
		private FieldLoganScroll loganScroll;


		[SerializeField]
		private Color selecteColor = Color.blue;


		[SerializeField]
		private Color unselectedColor = Color.black;

		[SerializeField]
		private Text[] logTypeTexts = new Text[5];

		private static List<string>[] FilterLogs;

		/// <summary>
		/// Static, so the selected type carries over to the next viewer instance.
		/// </summary>
		private static LogType LogType = LogType.Log;


		public static void Init() {

			FilterLogs = new List<string>[5];
			for (var i = 0; i < FilterLogs.Length; ++i) {

				FilterLogs[i] = new List<string>();
			}

			Logs = FilterLogs[(int)LogType];

			Application.logMessageReceived += OnLogMessageReceived;
		}

		static void OnLogMessageReceived(string condition, string unityStackTrace, LogType logType) {


			// The call stack is taken with file info at this handler; Unity's own trace argument
			// is not stored.
			var stackTrace = new StackTrace(true).ToString();

			var log = $"{condition}/{stackTrace}";

			var logs = FilterLogs[(int)logType];
			logs.Add(log);
		}


		public void OpenView() {
			

			this.Wait(1f, RefreshLog);
		}


		public void CloseView() {

			Destroy(gameObject);
		}


		public void ClearLog() {
			
			// Empties all five lists, not only the one selected.
			foreach (var log in FilterLogs) {

				log.Clear();
			}

			RefreshLog();
		}


		private void RefreshLog() {

			SelectLogType((int)LogType);
		}


		/// <summary>
		/// The index is cast straight to LogType and used to index FilterLogs, so it must be 0 to
		/// 4. Label i is highlighted only when i equals the index.
		/// </summary>
		public void SelectLogType(int logTypeIdx) {

			LogType = (LogType)logTypeIdx;
			Logs = FilterLogs[logTypeIdx];

			for (var i = 0; i < this.logTypeTexts.Length; ++i) {

				var on = i == logTypeIdx;
				this.logTypeTexts[i].color = on ? this.selecteColor : this.unselectedColor;
			}

			this.loganScroll.RefreshLog();
		}
	}
}
