/*
 * A ScriptableObject asset, loaded from Resources by its type name, that holds field development
 * settings and exposes them as static properties. Instance loads the asset lazily, and only when
 * GlobalSettings.IsDevelopment is true; otherwise it stays null. Working checks for a null
 * Instance, returning false and ignoring writes, while every other property reads and writes the
 * asset directly. Writes change the loaded asset object, so every caller sees them for the rest of
 * the session.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Outing;
using UnityEngine;
using NonTaskObjectBaseController = Selririx.Pocoran.Controllers.Outing.NonTaskObjectBaseController;

namespace Selririx.Pocoran.Controllers.Quest
{
	public class FieldWorker : ScriptableObject
	{
		private static FieldWorker instance;

		private static FieldWorker Instance
		{
			get
			{
				// The asset is loaded on first access; if loading gives null, it is tried again on
				// the next access.
				if (GlobalSettings.IsDevelopment && instance == null)
					instance = Resources.Load<FieldWorker>(nameof(FieldWorker));

				return instance;
			}
		}


		[SerializeField]
		private bool working;

		public static bool Working
		{
			// Gives false when no asset is loaded, so checks against it need no separate guard.
			get { return Instance != null && Instance.working; }
			set
			{
				if(Instance != null)
					Instance.working = value;
			}
		}

		[SerializeField]
		private bool fieldDebugger;

		public static bool FieldDebugger
		{
			get { return Instance.fieldDebugger; }
			set { Instance.fieldDebugger = value; }
		}

		[SerializeField]
		private string specialName = "プロの秘密";

		public static string SpecialName
		{
			get { return Instance.specialName; }
			set { Instance.specialName = value; }
		}

		[SerializeField]
		private TaskObjectData[] taskObjects = new TaskObjectData[0];

		/// <summary>
		/// Returns the asset's own array, so changing its elements changes the loaded asset.
		/// </summary>
		public static TaskObjectData[] TaskObjects
		{
			get
			{
				return Instance.taskObjects;
			}
			set
			{
				Instance.taskObjects = value;
			}
		}



		[SerializeField]
		private NonTaskObjectBaseController[] nonTaskObjects = new NonTaskObjectBaseController[0];

		public static NonTaskObjectBaseController[] NonTaskObjects
		{
			get { return Instance.nonTaskObjects; }
			set { Instance.nonTaskObjects = value;}
		}


		[SerializeField]
		private string forceFieldName;

		public static string ForceFieldName
		{
			get { return Instance.forceFieldName; }
			set { Instance.forceFieldName = value; }
		}


		[SerializeField]
		private bool changeStartPosition;

		public static bool ChangeStartPosition
		{
			get { return Instance.changeStartPosition; }
			set { Instance.changeStartPosition = value; }
		}


		[SerializeField]
		private Vector2 startPosition;
		public static Vector2 StartPosition
		{
			get { return Instance.startPosition; }
			set { Instance.startPosition = value; }
		}



		[SerializeField]
		private bool hideCountDown;
		public static bool HideCountDown
		{
			get { return Instance.hideCountDown; }
			set { Instance.hideCountDown = value; }
		}
		
		[SerializeField]
		private bool longPressJump;
		public static bool LongPressJump
		{
			get { return Instance.longPressJump; }
			set { Instance.longPressJump = value; }
		}

		[SerializeField]
		private bool removableManekin;
		public static bool RemovableManekin
		{
			get { return Instance.removableManekin; }
			set { Instance.removableManekin = value; }
		}


		[SerializeField]
		private bool connectPhotonCloud;
		public static bool ConnectPhotonCloud
		{
			get { return Instance.connectPhotonCloud; }
			set { Instance.connectPhotonCloud = value; }
		}



		[SerializeField]
		private float adjustSortingOrderOffset;
		public static float AdjustSortingOrderOffset
		{
			get { return Instance.adjustSortingOrderOffset; }
			set { Instance.adjustSortingOrderOffset = value; }
		}
	}
}
