/*
 * Sets TimeStatus to the status of the latest configured time that has already passed, using the
 * date manager's time scaled by timeScale. Start sorts the settings newest first. The check then
 * runs once after the date manager initializes, or every checkIntervalSecond when that value is
 * positive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniLinq;
using UniRx;
using Selririx.Pocoran.Utils;
using Selririx.Framework;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Controller
{
	[Serializable]
	public class TimeStatusSetting
	{
		public SerializableDateTime dateTime;
		public string status;
	}

	public class TimeStatusComponent : CustomMonoBehaviour
	{
		[SerializeField]
		private List<TimeStatusSetting> timeStatusSettings;

		[SerializeField]
		private float timeScale = 1.0f;

		[SerializeField]
		private float checkIntervalSecond = 0.0f;

		public StringReactiveProperty TimeStatus
		{
			get{ 
				if (_status == null) 
				{ 
					_status = new StringReactiveProperty ();
				} 
				return _status;
			}
		}
		[SerializeField]
		private StringReactiveProperty _status;

		List<TimeStatusSetting> _sortedList;

		void Start()
		{
			if (timeStatusSettings.IsNullOrEmpty ()) { return; }

			_sortedList = timeStatusSettings.OrderByDescending (x => x.dateTime.GetValue ()).ToList();

			StartCoroutine (CheckStatusCoroutine ());
		}

		IEnumerator CheckStatusCoroutine()
		{
			// wait until initialized
			yield return new WaitUntil(() => 
				{
					return ApplicationMonoBehaviour<DateTimeManager>.Instance.IsInit();
				});
			if(checkIntervalSecond > 0)
			{
				Observable.Interval (TimeSpan.FromSeconds (checkIntervalSecond)).Subscribe (_ => 
					{
						CheckStatus ();
					}).AddTo(gameObject);
			}
			else
			{
				CheckStatus ();
			}
		}

		void CheckStatus()
		{
			if(_sortedList.IsNullOrEmpty()){ return; }

			DateTime now = ApplicationMonoBehaviour<DateTimeManager>.Instance.GetScaledTime (timeScale);
			for (int i = 0; i < _sortedList.Count; i++) 
			{
				var setting = _sortedList [i];
				// Scanning newest first means the first time earlier than now wins. With settings
				// at 9:00 and 12:00 and now at 10:00, 12:00 is skipped and 9:00's status applies;
				// if no time has passed yet, the status stays unchanged.
				if(setting.dateTime.GetValue() < now)
				{
					_status.Value = setting.status;
					break;
				}
			}
		}
	}
}
