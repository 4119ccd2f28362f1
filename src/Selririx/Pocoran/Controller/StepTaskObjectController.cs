/*
 * Runs a multi-step selection task. Each entry in stepItemSets is one step, and the item picked in
 * the current step carries an assigned result: a Hit advances the reactive step counter, and a
 * Miss finishes the task as failed. Passing the last step runs the optional success action before
 * finishing as a success. Before play starts, results are assigned according to settingType: kept,
 * redrawn on every start, drawn once per scene load, or drawn once and saved as JSON in a
 * per-object cache file. OnTaskStart creates the step subscription and OnTaskEnd disposes it and
 * resets the counter.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UnityEngine;
using UniRx;
using UniLinq;
using System.IO;
using System.Collections.Generic;
using Selririx.Pocoran.TaskObjectArchitecture.Interface;

namespace Selririx.Pocoran.Controller
{
	public class StepTaskObjectController : TaskObjectBaseController, ICountInput
	{
		[SerializeField]
		SettingType settingType;

		[SerializeField]
		AsyncActionBehaviour successAction;

		[SerializeField]
		string successAnimation;

		/// <summary>
		/// Finish status used only after successAction completes; without a successAction the
		/// literal "accomplished" is reported instead.
		/// </summary>
		[SerializeField]
		string successStatusValue = "accomplished";

		[SerializeField]
		string failStatusValue = "accomplished";

		/// <summary>
		/// Where the player is moved on failure; when null, the current join point is used.
		/// </summary>
		[SerializeField]
		UnityEngine.Transform failTransform;

		[SerializeField]
		List<StepItemSetController> stepItemSets;

		/// <summary>
		/// When true, a successful finish broadcasts StepTaskAllReset so every
		/// DrawingEveryLoadScene controller draws new results on its next start.
		/// </summary>
		[SerializeField]
		bool allReset;

		/// <summary>
		/// Index into stepItemSets of the step awaiting a selection; a value equal to
		/// stepItemSets.Count means every step was passed.
		/// </summary>
		ReactiveProperty<int> currentStep = new ReactiveProperty<int>();

		public IReadOnlyReactiveProperty<int> Count
		{
			get
			{
				return currentStep;
			}
		}

		public override bool Cancellation
		{
			get { return false; }
		}

		public override bool IsAnimationClear
		{
			get { return false; }
		}

		public override bool RequiredStart
		{
			get { return false; }
		}

		StepItemController currentStepItem;
		public StepItemController CurrentStepItem { get { return currentStepItem; } }

		IDisposable stepDisposable;
		/// <summary>
		/// Set after the first start so the DrawingOneTime and DrawingEveryLoadScene modes skip
		/// drawing; only the StepTaskAllReset subscription clears it.
		/// </summary>
		bool alreadySetting;

		public class StepTaskAllReset
		{

		}

		enum SettingType
		{ 
			Decided, // すでに決まっている

			DrawingEveryTime, // 抽選し直し
			DrawingOneTime, // 最初のロード時に抽選
			DrawingEveryLoadScene, // シーンロードごとに抽選
		}

		void Start()
		{
			// Only the per-scene-load mode listens for the reset message, and the subscription
			// ends with this gameObject.
			if(settingType == SettingType.DrawingEveryLoadScene)
			{
				MessageBroker.Default.Receive<StepTaskAllReset>()
					.Subscribe(_ =>
					{
						alreadySetting = false;
					})
					.AddTo(gameObject);
			}
		}

		public override void OnTaskSuccess(Action onComplete)
		{
			if(allReset)
			{
				MessageBroker.Default.Publish(new StepTaskAllReset());
			}

			SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController.SetAnimationKeySync(successAnimation, false);
			onComplete();
		}

		public override void OnTaskFail(Action onComplete)
		{
			onComplete();

			var player = SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController;
			player.SetAnimationKeySync(player.StandAnimation.motion, true);
			// Relocation and the camera pan are skipped when the action points count as the same
			// point.
			if(!actionPoints.IsSamePoint)
			{
				var point = GetFailPosition();
				player.SetPositionSync(point, PhotonTargets.All);
				SingletonMonoBehaviour<CameraMoveManager>.Instance.Move(point, 0.5f);
			}
		}

		public override void OnTaskEnd()
		{
			IsParticipating = false;
			stepDisposable.Dispose();
			currentStep.Value = 0;
			currentStepItem = null;
		}

		public override void OnTaskStart()
		{
			IsParticipating = true;

			// With no steps configured, the task finishes at once as a success and logs an error.
			if(stepItemSets == null || stepItemSets.Count == 0)
			{
				FinishNotify(true, "accomplished");
				Debug.LogError("step sets is not setting");
				return;
			}

			switch(settingType)
			{
				case SettingType.Decided:
					break;

				case SettingType.DrawingOneTime:
					// The saved file is tried first, and results are drawn and saved only when
					// nothing could be loaded.
					if(!alreadySetting && !LoadResultCase())
					{
						SetRandomResultCase();
						SaveResultCase();
					}
					break;

				case SettingType.DrawingEveryTime:
					SetRandomResultCase();
					break;

				case SettingType.DrawingEveryLoadScene:
					if(!alreadySetting)
						SetRandomResultCase();
					break;
			}

			alreadySetting = true;

			var player = SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController;
			// ReactiveProperty pushes its current value on subscribe, so step 0 is handled
			// immediately and every increment re-enters here. For example, with 3 sets, steps 0, 1
			// and 2 each wait for a selection, and a Hit on step 2 sets the value to 3, which
			// takes the success branch.
			stepDisposable = currentStep.SubscribeWithState2(SingletonMonoBehaviour<CameraMoveManager>.Instance, player, (step, camera, _player) =>
			{
				camera.MoveOnPlayer(_player.CurrentPosition, 1);

				if(step < stepItemSets.Count)
				{
					stepItemSets[step].SelectedAsObservable()
						.Subscribe(x =>
						{
							currentStepItem = x;

							switch(x.AssignedResult)
							{
								case StepResultCase.Hit:
									currentStep.Value++;
									break;
								case StepResultCase.Miss:
									FinishNotify(false, failStatusValue);
									break;
							}
						});
				}
				else if(successAction != null)
				{
					successAction.Invoke(() =>
					{
						FinishNotify(true, successStatusValue);
					});
				}
				else
				{
					FinishNotify(true, "accomplished");
				}
			});
		}

		void SetRandomResultCase()
		{
			stepItemSets.ForEach(x => x.SetRandomResultCase());
		}

		/// <summary>
		/// Applies saved results by index. Saved entries beyond the number of sets are ignored, and
		/// sets without a saved entry keep their current results.
		/// </summary>
		void SetResultCase(List<StepData> data)
		{
			for(int i =0; i < data.Count; i++)
			{
				if(stepItemSets.Count > i)
					stepItemSets[i].SetResultCase(data[i].value);
			}
		}

		UnityEngine.Vector3 GetFailPosition()
		{
			return failTransform != null ? failTransform.position : GetCurrentJoinPoint();
		}

		/// <summary>
		/// Returns false when the file is absent or when reading, parsing or applying it throws.
		/// </summary>
		bool LoadResultCase()
		{
			var path = GetSavePath();
			if(!File.Exists(path))
				return false;
			
			try
			{
				var data = JsonUtility.FromJson<StepDataSet>(ES2.Load<string>(path));
				SetResultCase(data.value);
			}
			catch
			{
				return false;
			}
			return true;
		}

		void SaveResultCase(bool overwrite = false)
		{
			var path = GetSavePath();
			// Without overwrite, an existing file is kept, so the first drawn results persist.
			if(!overwrite && File.Exists(path))
				return;

			var set = new StepDataSet();
			// Writes one StepData per set in list order, matching the index mapping SetResultCase
			// reads back.
			set.value = stepItemSets.Select(x => new StepData(x.GetResultCase())).ToList();

			ES2.Save(JsonUtility.ToJson(set), path);
		}

		string GetSavePath()
		{
			// One cache file per field object id.
			return PersistenceUtility.GetAbsoluteCachePath() + "/" + FieldObject.id;
		}
	}
}
