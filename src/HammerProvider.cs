/*
 * Shows a hammer accessory on the mannequin of each playing player of the matching game on the
 * same object. When a player joins, the owning client picks a random hammer and announces it by
 * RPC to the others, including players who spawn later. Every client then waits on
 * EnhanceManager's cache, loads the hammer's asset bundle and attaches the instance. Instances
 * live in a static dictionary keyed by user id, which Detache and DetacheAll empty when a player
 * leaves or the Photon connection drops.
 */
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using UniRx;
using UnityEngine;






public class HammerProvider : CustomMonoBehaviour
{
	[SerializeField]
	string attachementId = "054_arm_item02";

	/// <summary>
	/// Static, so every HammerProvider shares it; it holds at most one hammer object per user id.
	/// </summary>
	static Dictionary<long, GameObject> allAttachedObjects = new Dictionary<long, GameObject>();

	void Start()
	{
		var gameSystem = GetComponent<MatchingGameSystem>();

		gameSystem.PlayingPlayers.ObserveAdd().SubscribeWithState(gameSystem, (entryPlayer, g) =>
		{
			Attach(entryPlayer.Value, g);
		});

		gameSystem.PlayingPlayers.ObserveRemove().Subscribe(entryPlayer => {
			
			Detache(entryPlayer.Value);
		});

		// Take(1), so only the first disconnect clears the hammers.
		PhotonManager.Instance.OnDisconnectedFromPhotonObservable.Take(1).Subscribe(_ => {
			DetacheAll();
		});
	}

	private void Attach(OutingPlayerController player, MatchingGameSystem gameSystem)
	{
		if(player.photonView.isMine)
		{
			EnhanceManager.SelectRandomHammer(player.UserId).Subscribe(h => {

				// Announces the choice to clients already present; their OnSelectedHammer fills
				// their cache through SelectHammer.
				gameSystem.photonView.RPC("OnSelectedHammer", PhotonTargets.Others, player.UserId, h.hammerId);


				// Each provider keeps only one announcement subscription; disposing the previous
				// one stops an older hammer from being re-sent to new spawns.
				if(selectedNotificationDisposable != null)
				{
					selectedNotificationDisposable.Dispose();
				}

				// Players who spawn later missed the broadcast above, so each spawn gets a
				// targeted RPC with this hammer.
				selectedNotificationDisposable = gameSystem.OnSpawnAsObservable.Subscribe(p => {

					gameSystem.photonView.RPC("OnSelectedHammer", p, player.UserId, h.hammerId);

				}).AddTo(gameObject);
			});
		}

		// Both loads below stop if this player is removed first, so a hammer is not attached to a
		// player who has left.
		var onRemovePlayer = gameSystem.PlayingPlayers.ObserveRemove().Where(p => p.Value == player);

		// Runs on every client, including the owner, and completes once the cache holds a hammer
		// for this user.
		EnhanceManager.GetHammerAsync(player.UserId).TakeUntil(onRemovePlayer).Subscribe(hammer => {
			Selririx.Framework.SingletonMonoBehaviour<Selririx.Pocoran.Managers.SingleAssetBundleManager>.Instance.Load<GameObject>(hammer.bundleId, false).TakeUntil(onRemovePlayer).SubscribeWithState2(hammer, player, (hammerPrefab, h, p) =>
			{
				var hm = Object.Instantiate(hammerPrefab);
				var accessory = hm.GetComponent<EnhanceAccessory>();

				// A prefab without EnhanceAccessory stays instantiated but is neither tracked nor
				// attached.
				if(accessory == null)
				{
					return;
				}

				accessory.Initialize(h.level);

				// Removes any hammer already tracked for this user, because Dictionary.Add throws
				// on a duplicate key.
				DestroyHammerIfExist(player);

				allAttachedObjects.Add(player.UserId, hm);

				SwitchActiveAccessory(p, accessory);

				// Repeats the attachment whenever the mannequin switches; the subscription ends
				// with either the player or the hammer object.
				p.OnSwitchManekinAsObservable.SubscribeWithState2(p, accessory, (_, p2, a) =>
				{
					SwitchActiveAccessory(p2, a);
				}).AddTo(p.gameObject).AddTo(hm);

			}).AddTo(player.gameObject);
		}).AddTo(player.gameObject);
	}

	private void SwitchActiveAccessory(OutingPlayerController player, EnhanceAccessory accessory)
	{
		// A hidden player keeps the hammer, but it is inactive.
		if (player.IsShow)
		{
			// After attaching at attachementId, local position and scale are reset and the
			// configured rotation is applied.
			player.manekinController.AttachmentController.DirectAttache(attachementId, accessory.gameObject);
			accessory.gameObject.transform.localPosition = Vector3.zero;
			accessory.gameObject.transform.localScale = Vector3.one;
			accessory.gameObject.transform.localEulerAngles = accessory.EnhanceAccessorySetting.localRotation;
			accessory.gameObject.SetActive(true);
		}
		else
		{
			accessory.gameObject.SetActive(false);
		}
	}

	System.IDisposable selectedNotificationDisposable;
	
	private void Detache(OutingPlayerController player)
	{
		
		// Only the owner set up the spawn announcement, so only the owner disposes it.
		if(player.photonView.isMine)
		{
			if(selectedNotificationDisposable != null)
			{
				selectedNotificationDisposable.Dispose();
			}
		}

		// Clearing the cache makes a later GetHammerAsync for this user wait for a new selection.
		EnhanceManager.ClearCache(player.UserId);

		DestroyHammerIfExist(player);
	}

	void DestroyHammerIfExist(OutingPlayerController player)
	{
		
		if (!allAttachedObjects.ContainsKey(player.UserId))
		{
			return;
		}

		var hammerObject = allAttachedObjects[player.UserId];

		allAttachedObjects.Remove(player.UserId);

		Destroy(hammerObject.gameObject);
	}

	void DetacheAll()
	{
		foreach(var hammer in allAttachedObjects)
		{
			Destroy(hammer.Value);
		}
		allAttachedObjects.Clear();
	}

	/// <summary>
	/// Target of the RPCs sent from Attach; the empty Subscribe starts the request so that this
	/// client's cache is filled.
	/// </summary>
	[PunRPC]
	void OnSelectedHammer(long userId, int hammerId)
	{
		EnhanceManager.SelectHammer(userId, hammerId).Subscribe();
	}

	
}
