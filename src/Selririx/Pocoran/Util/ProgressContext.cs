/*
 * The maximum grows through AddMaxValue while Notify sets the current value, and each change
 * reports a clamped fraction. Messages live in a dictionary sorted by priority key, and each
 * change re-sends the one to show.
 */
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Util
{
	/// <summary>
	/// 読み込みの進捗とメッセージをまとめて通知する
	/// 進捗は Notify した値 / MaxValue (0~1)
	/// メッセージは優先度の高いものから表示し、EndProgress で取り下げる
	/// </summary>
	public class ProgressContext
	{
		private readonly Action<float> onProgress;
		private readonly Action<string> onMessage;
		private readonly SortedDictionary<int, string> messages = new SortedDictionary<int, string>();
		private long maxValue;
		private long currentValue;

		public ProgressContext(Action<float> onProgress, Action<string> onMessage = null)
		{
			this.onProgress = onProgress;
			this.onMessage = onMessage;
		}

		public long MaxValue
		{
			get { return maxValue; }
		}

		public long CurrentValue
		{
			get { return currentValue; }
		}

		public void AddMaxValue(long value)
		{
			maxValue += value;
			// Re-reports the same current value, so the fraction drops as work is added.
			Notify(currentValue);
		}

		public void Notify(long value)
		{
			currentValue = value;
			if (onProgress != null)
			{
				// The fraction is 0 when no maximum exists and never exceeds 1: 30 of 120 reports
				// 0.25, and 150 of 120 reports 1.
				onProgress(maxValue <= 0 ? 0f : Math.Min(1f, (float)value / maxValue));
			}
		}

		public void SetProgressMessage(int priority, string message)
		{
			// Setting an existing priority replaces its message.
			messages[priority] = message;
			ShowMessage();
		}

		public void EndProgress(int priority)
		{
			if (messages.Remove(priority))
			{
				ShowMessage();
			}
		}

		private void ShowMessage()
		{
			if (onMessage == null)
			{
				return;
			}
			string message = null;
			foreach (var pair in messages)
			{
				// Keys iterate in ascending order, so this leaves the message with the largest
				// priority; with none left, an empty string is sent.
				message = pair.Value;
			}
			onMessage(message ?? string.Empty);
		}
	}
}
