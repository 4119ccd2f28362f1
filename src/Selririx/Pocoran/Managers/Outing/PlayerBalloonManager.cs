/*
 * Instantiates outing UI prefabs (speech balloons, player names, message plates, item-consume
 * popups and text balloons) and parents each one under a container assigned on the component.
 * Balloon creation shares balloonContainer, which any caller can replace by passing a container to
 * Create or CreateByRectTransform; the replacement then applies to later balloons too, including
 * text balloons. The greeting and help helpers build on Create, choose their icon by a fixed index
 * into icons, and set a fixed guide target id.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using System;
using UnityEngine;

namespace Selririx.Pocoran.Managers.Outing
{
	public class PlayerBalloonManager : SingletonMonoBehaviour<PlayerBalloonManager>
	{
		/// <summary>
		/// A non-null container is stored, not used just once, so it becomes the parent for every
		/// later Create, CreateByRectTransform and CreateTextBalloon call. SetParent is called
		/// without worldPositionStays, so Unity keeps the instance's world transform.
		/// </summary>
		public T Create<T>(T prefab, RectTransform container = null) where T : UIMonoBehaviour
		{
			if (container != null)
			{
				this.balloonContainer = container;
			}
			T t = UnityEngine.Object.Instantiate<T>(prefab);
			t.transform.SetParent(this.balloonContainer);
			return t;
		}

		public RectTransform CreateByRectTransform(RectTransform prefab, RectTransform container = null)
		{
			if (container != null)
			{
				this.balloonContainer = container;
			}
			RectTransform rectTransform = UnityEngine.Object.Instantiate<RectTransform>(prefab);
			rectTransform.transform.SetParent(this.balloonContainer);
			return rectTransform;
		}

		/// <summary>
		/// Uses icons[0] and the outing_greeting target, and leaves balloonSound as the prefab has
		/// it.
		/// </summary>
		public PlayerBalloonController CreateGreetingBalloon(RectTransform parent = null)
		{
			PlayerBalloonController playerBalloonController = this.Create<PlayerBalloonController>(this.balloonPrefab, parent);
			playerBalloonController.Initialize();
			playerBalloonController.image.sprite = this.icons[0];
			playerBalloonController.navi.SetTargetId("outing_greeting");
			return playerBalloonController;
		}

		public PlayerBalloonController CreateHelpBalloon(RectTransform parent = null)
		{
			PlayerBalloonController playerBalloonController = this.Create<PlayerBalloonController>(this.balloonPrefab, parent);
			// The help sound is assigned before Initialize runs. The icon comes from icons[1], so
			// the array needs at least two entries for this call.
			playerBalloonController.balloonSound = this.helpSound;
			playerBalloonController.Initialize();
			playerBalloonController.image.sprite = this.icons[1];
			playerBalloonController.navi.SetTargetId("outing_help");
			return playerBalloonController;
		}

		public WorldPlayerNameController CreatePlayerName(string name, bool isFriend, Transform synchroTransform)
		{
			return WorldPlayerNameController.Create(this.playerNamePrefab, name, isFriend, synchroTransform, this.nameContainer);
		}

		/// <summary>
		/// Returns null before instantiating anything when the server master has no available-item
		/// model for the id. The owned commodity is passed to Init without a check. After
		/// parenting, scale is reset to one and the world position is set to adventPos.
		/// </summary>
		public NaturalObjectPopup CreateConsumeRquriedItemBalloon(Vector3 adventPos, long requiredItemId, Action onCancel)
		{
			OwnedCommodity ownedCommodity = ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetCommodityItem(requiredItemId);
			ItemModelAvailable itemModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelAvailable>(requiredItemId);
			if (itemModel == null)
			{
				return null;
			}
			NaturalObjectPopup naturalObjectPopup = UnityEngine.Object.Instantiate<NaturalObjectPopup>(this.itemConsumePrefab);
			naturalObjectPopup.transform.SetParent(this.itemConsumeBalloonContainer);
			naturalObjectPopup.transform.localScale = Vector3.one;
			naturalObjectPopup.transform.position = adventPos;
			naturalObjectPopup.Init(itemModel, ownedCommodity, onCancel);
			return naturalObjectPopup;
		}

		public PlayerMessagePlateController CreateMessagePlate(string message, Transform synchroTransform = null, Func<bool> onTerm = null)
		{
			PlayerMessagePlateController playerMessagePlateController = UnityEngine.Object.Instantiate<PlayerMessagePlateController>(this.messagePlatePrefab);
			playerMessagePlateController.transform.SetParent(this.messagePlateContainer);
			// The plate's layer is checked against its new parent before Initialize; balloons
			// created here skip this step.
			CommonWorldSpaceCamera.CheckParentLayer(playerMessagePlateController.transform);
			playerMessagePlateController.Initialize(message, synchroTransform, onTerm);
			return playerMessagePlateController;
		}

		public CommonTextBalloon CreateTextBalloon()
		{
			CommonTextBalloon commonTextBalloon = UnityEngine.Object.Instantiate<CommonTextBalloon>(this.textBalloonPrefab);
			commonTextBalloon.transform.SetParent(this.balloonContainer);
			return commonTextBalloon;
		}

		/// <summary>
		/// Default parent for balloons, replaced whenever Create or CreateByRectTransform receives
		/// a container.
		/// </summary>
		public RectTransform balloonContainer;

		public RectTransform messagePlateContainer;

		public RectTransform itemConsumeBalloonContainer;

		[SerializeField]
		private RectTransform nameContainer;

		public PlayerBalloonController balloonPrefab;

		public PlayerMessagePlateController messagePlatePrefab;

		public NaturalObjectPopup itemConsumePrefab;

		[SerializeField]
		private WorldPlayerNameController playerNamePrefab;

		[SerializeField]
		private CommonTextBalloon textBalloonPrefab;

		public Sprite[] icons;

		public SoundManager helpSound;
	}
}
