/*
 * Serializable containers that StepTaskObjectController saves as JSON: one StepData per step set,
 * each holding that set's StepResultCase list.
 */
using System.Collections.Generic;
using UnityEngine;
using Selririx.Pocoran.Model;
using System;

namespace Selririx.Pocoran.Model
{
	[Serializable]
    public class StepDataSet
    {
		public List<StepData> value;
	}

	[Serializable]
	public class StepData
	{
		public List<StepResultCase> value;
		public StepData(List<StepResultCase> data) { value = data; }

		public bool IsEmpty()
		{
			return value == null || value.Count == 0;
		}
	}
}
