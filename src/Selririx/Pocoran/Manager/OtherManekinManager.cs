/*
 * Keeps a capped, ordered roster of other users' mannequins, each tied to a pooled
 * ManekinController. An entry reserves a slot for the user id first, then fetches the profile
 * through OtherUserDataManager, then takes a mannequin from ManekinManager, applies the outfit and
 * places it under the given parent. Each async step checks that the id is still on the roster, so
 * a removal made in between cancels the rest of the entry. The cap is ManekinManager.MaxCount, or
 * the temporarily reduced count while that mode is on.
 */
namespace Selririx.Pocoran.Manager
{
	using System;
	using System.Collections.Generic;
	using Selririx.Framework;
	using Selririx.Pocoran.Controller;
	using Selririx.Pocoran.Dao;
	using Selririx.Pocoran.Model;
	using UnityEngine;

	public class OtherManekinManager : SingletonMonoBehaviour<OtherManekinManager>
	{
		/// <summary>
		/// User ids holding a slot, in entry order. An id is added as soon as an entry starts, so a
		/// slot can be reserved while it still has no controller.
		/// </summary>
		private List<long> currentOthersId = new List<long>();

		/// <summary>
		/// Filled only once a mannequin has been obtained for the user. RemoveByIndex evicts only
		/// ids found here, so slots that are still pending cannot be evicted by index.
		/// </summary>
		private Dictionary<long, ManekinController> manekins = new Dictionary<long, ManekinController>();

		public List<long> GetCurrentOthersId()
		{
			return this.currentOthersId;
		}

		public bool IsUsed(long userID)
		{
			return this.currentOthersId.Contains(userID);
		}

		/// <summary>
		/// Uses the same cap as GetUnUsedCount. For example, with the reduced mode on, a reduced
		/// max of 3 and 3 ids held, this returns true.
		/// </summary>
		public bool IsLimit()
		{
			if (ApplicationMonoBehaviour<ManekinManager>.Instance.isTemporarilyReduceManekinEnabled)
			{
				return this.currentOthersId.Count >= ApplicationMonoBehaviour<ManekinManager>.Instance.temporarilyReducedMaxCount;
			}
			return this.currentOthersId.Count >= ManekinManager.MaxCount;
		}

		/// <summary>
		/// This can go negative if the roster already exceeds a cap that was lowered later. For
		/// example, 5 ids against a reduced max of 3 gives -2.
		/// </summary>
		public int GetUnUsedCount()
		{
			if (ApplicationMonoBehaviour<ManekinManager>.Instance.isTemporarilyReduceManekinEnabled)
			{
				return ApplicationMonoBehaviour<ManekinManager>.Instance.temporarilyReducedMaxCount - this.GetCurrentOthersId().Count;
			}
			return ManekinManager.MaxCount - this.GetCurrentOthersId().Count;
		}

		public int GetUsedCount()
		{
			return this.currentOthersId.Count;
		}

		/// <summary>
		/// When the roster is full, the user at removeTargetIndex is evicted first. If that
		/// eviction fails (index out of range, or the slot has no mannequin yet), the whole entry
		/// is dropped and no callback runs.
		/// </summary>
		public void EntryRemoveByIndex(long userId, Transform parent, Action<ManekinController> onCompete, Action<Exception> onError, int removeTargetIndex = 1, Action<long> onRemovedAction = null, bool isStand = true, bool waitUntil = true)
		{
			if (this.IsLimit())
			{
				long removedUserId = this.RemoveByIndex(removeTargetIndex, true);
				if (removedUserId == -1)
				{
					return;
				}
				if (onRemovedAction != null)
				{
					onRemovedAction(removedUserId);
				}
			}
			if (!this.IsLimit())
			{
				// Reserves the slot before any async work, so IsLimit counts this user while the
				// profile and mannequin are still loading.
				this.currentOthersId.Add(userId);
				SingletonMonoBehaviour<OtherUserDataManager>.Instance.Get(userId, delegate (OtherUserInformation userInfo)
				{
					// The id may have been removed while the profile was loading. In that case the
					// entry stops here.
					if (!this.currentOthersId.Contains(userId))
					{
						return;
					}
					ManekinController otherPlayerManekin = ApplicationMonoBehaviour<ManekinManager>.Instance.GetOtherPlayerManekin();
					Action<ManekinController> onGetManekin = delegate (ManekinController manekin)
					{
						this.manekins[userId] = manekin;
						// The controller is recorded and held before the outfit loads, so
						// IsRemoved and RemoveByUserId can act on it during the load.
						manekin.Hold();
						manekin.SetOtherUserData(userId, userInfo.outfit, delegate
						{
							// Both cases give up the slot: the user was removed during the outfit
							// load, or the parent Transform is missing or destroyed.
							if (!this.manekins.ContainsKey(userId) || parent == null)
							{
								this.currentOthersId.Remove(userId);
							}
							else
							{
								manekin.Put(parent, isStand, null, 0);
								if (onCompete != null)
								{
									onCompete(manekin);
								}
							}
						}, onError, null);
					};
					if (otherPlayerManekin == null)
					{
						// If the other-player pool is not initialised yet, the mannequin is
						// requested asynchronously. If it is initialised but returned nothing, the
						// reserved slot is given up.
						if (!ApplicationMonoBehaviour<ManekinManager>.Instance.IsOthersInit())
						{
							ApplicationMonoBehaviour<ManekinManager>.Instance.GetOtherPlayerManekin(delegate (ManekinController m)
							{
								Debug.Log("GetOtherPlayerManekin (async): m = " + (m != null));
								if (m != null)
								{
									onGetManekin(m);
								}
								else
								{
									this.currentOthersId.Remove(userId);
								}
							}, waitUntil);
						}
						else
						{
							this.currentOthersId.Remove(userId);
						}
					}
					else
					{
						onGetManekin(otherPlayerManekin);
					}
				}, onError);
			}
		}

		/// <summary>
		/// Returns true when the user has no mannequin, or when a different controller is now
		/// mapped to that user. A caller holding an old controller can use this to tell that it no
		/// longer belongs to the user.
		/// </summary>
		public bool IsRemoved(long userId, ManekinController manekin)
		{
			return !this.manekins.ContainsKey(userId) || this.manekins[userId] != manekin;
		}

		public void EntryRemoveByUserId(long userId, Transform parent, Action<ManekinController> onCompete, Action<Exception> onError, int removeTargetUserId, Action<long> onRemovedAction = null, bool isStand = true)
		{
			// If removeTargetUserId is not on the roster, IndexOf yields -1. RemoveByIndex then
			// returns -1, so a full roster rejects the new entry.
			this.EntryRemoveByIndex(userId, parent, onCompete, onError, this.currentOthersId.IndexOf(removeTargetUserId), onRemovedAction, isStand, true);
		}

		public long RemoveByIndex(int index, bool releaseCache = false)
		{
			long removedUserId = -1L;
			// Returns -1 when the index is out of range, or when the user at that index has no
			// mannequin yet.
			if (index < this.currentOthersId.Count && index >= 0)
			{
				long targetUserId = this.currentOthersId[index];
				if (this.manekins.ContainsKey(targetUserId))
				{
					removedUserId = targetUserId;
					this.RemoveByUserId(targetUserId, releaseCache);
				}
			}
			return removedUserId;
		}

		public void RemoveByUserId(long userId, bool releaseCache = false)
		{
			if (!this.IsUsed(userId))
			{
				return;
			}
			// The id is dropped even if no controller exists yet, which makes pending entry
			// callbacks stop at their roster check.
			this.currentOthersId.Remove(userId);
			if (this.manekins.ContainsKey(userId))
			{
				this.manekins[userId].Return(releaseCache);
				this.manekins.Remove(userId);
			}
		}
	}
}
