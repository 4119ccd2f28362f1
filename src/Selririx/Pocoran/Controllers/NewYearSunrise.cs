/*
 * Moves a sun object along an arc during configured time windows. Start parses each window's
 * strings once and stores its duration and displacement, then starts a coroutine that calls
 * Sunrise every checkInterval seconds. Sunrise finds the window containing the managed time,
 * creates the sun from Resources if needed, and places it by progress through the window. Outside
 * all windows the sun is destroyed.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Util;
using Selririx.Framework;

namespace Selririx.Pocoran.Controllers
{
	public class NewYearSunrise : MonoBehaviour
	{
		[Serializable]
		class Setting
		{
			public string StartAt = "2017-01-01 04:00:00";
			public string EndAt = "2017-01-01 12:00:00";
			public Vector3 StartPos = new Vector3(80, -70, 0);
			public Vector3 EndPos = new Vector3(120, -47, 0);
			public float Top = 20;

			[NonSerialized] public DateTime StartTime;
			[NonSerialized] public DateTime EndTime;
			[NonSerialized] public double MoveTime;
			[NonSerialized] public Vector3 MovePos;
		}
		[SerializeField]
		private Setting[] settings = default(Setting[]);
		[SerializeField]
		private float checkInterval = 3.0f;

		private static readonly string SunPath = "Prefabs/Outing/NewYearSun";
		private static readonly float SunScale = 2.75f;
		private void Start()
		{
			foreach (var setting in this.settings)
			{
				setting.StartTime = DateTime.Parse(setting.StartAt);
				setting.EndTime = DateTime.Parse(setting.EndAt);
				// Stored in milliseconds so that Sunrise can divide the elapsed milliseconds by it
				// to get a fraction.
				setting.MoveTime = (setting.EndTime - setting.StartTime).TotalMilliseconds;
				setting.MovePos = setting.EndPos - setting.StartPos;
			}

			StartCoroutine(this.SunriseCoroutine());
		}
		private IEnumerator SunriseCoroutine()
		{
			while (true)
			{
				this.Sunrise();
				yield return new WaitForSeconds(this.checkInterval);
			}
		}

		private Transform sun;
		private void Sunrise()
		{
			var time = DateTimeManager.Instance.GetManagedTime(); 
			// Both ends are inclusive, and when windows overlap the first listed one wins.
			var setting = this.settings.Where(i => time >= i.StartTime && time <= i.EndTime).FirstOrDefault();
			if (setting != null)
			{
				if (this.sun == null)
				{
					var prefab = Resources.Load(SunPath);
					this.sun = ((GameObject)GameObject.Instantiate(prefab)).transform;
					this.sun.SetParent(this.transform);
					this.sun.localPosition = Vector3.zero;
					// The z scale is 0, so the sun is flattened in depth.
					this.sun.localScale = new Vector3(SunScale, SunScale, 0);
				}
				// Fraction of the window elapsed, e.g. four hours into an eight-hour window gives
				// 0.5.
				var nowMoveTime = (float)((time - setting.StartTime).TotalMilliseconds / setting.MoveTime);
				this.sun.localPosition = setting.StartPos + setting.MovePos * nowMoveTime;
				// Adds a half-sine lift, 0 at both ends and Top at the middle; with 0.5 and Top 20
				// the sun sits 20 above the straight line.
				this.sun.AddLocalPositionY(setting.Top * Mathf.Sin(180 * nowMoveTime * Mathf.Deg2Rad));
			}
			else if (this.sun != null)
			{
				Destroy(this.sun.gameObject);
				this.sun = null;
			}
		}
	}
}
