/*
 * A serializable pairing of a mapped field object id with a task controller, kept in
 * FieldWorker.TaskObjects.
 */
using System;
using Selririx.Pocoran.Controller;
using UnityEngine;
using UnityEngine.Events;

namespace Selririx.Pocoran.Controllers.Quest
{
	[Serializable]
	public class TaskObjectData
	{
		public long MappedFieldObjectId;

		public TaskObjectBaseController TaskObject;
	}
}
