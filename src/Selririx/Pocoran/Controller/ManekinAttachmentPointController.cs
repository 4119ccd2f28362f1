/*
 * Maps attachment ids to anchor objects on a Spine skeleton. When first needed, it creates one
 * anchor under each SkeletonUtilityBone below root, named after the last '/' segment of the bone's
 * name, and indexes the anchors by name. Attach parents an item to an anchor and sets its local
 * transform, and IsAttached checks that parentage. ClearAttachments destroys the anchors so they
 * can be rebuilt.
 */
using Selririx.Framework;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	public class ManekinAttachmentPointController : CustomMonoBehaviour
	{
		public Transform root;

		/// <summary>
		/// Holds the created anchor objects rather than the bones; a nonempty list makes
		/// CreateAttachments skip creation.
		/// </summary>
		public List<GameObject> bones = new List<GameObject>();

		/// <summary>
		/// Built lazily from bones and keyed by anchor name; when names repeat, the later anchor
		/// replaces the earlier one.
		/// </summary>
		private Dictionary<string, GameObject> map = new Dictionary<string, GameObject>();

		/// <summary>
		/// Parents the item to the anchor's parent, the bone itself, and leaves the item's local
		/// transform untouched; unknown ids are ignored.
		/// </summary>
		public void DirectAttache(string attachmentId, GameObject item)
		{
			this.CreateAttachments();
			this.InitMap();
			if (this.map.ContainsKey(attachmentId))
			{
				Transform parent = this.map[attachmentId].transform.parent;
				item.transform.SetParent(parent);
			}
		}

		public void Attach(ManekinAttachmentObjectController attachmentObject)
		{
			this.Attach(attachmentObject.attachmentId, attachmentObject.gameObject, attachmentObject.localPosition, attachmentObject.rotation, attachmentObject.localScale);
		}

		/// <summary>
		/// After placing the item, this sets the anchor's own local transform, which moves every
		/// item on that anchor; the id must exist, or the dictionary indexer throws.
		/// </summary>
		public void Attach(string attachmentId, GameObject item, Vector3 localPosition, float rotation, Vector3 localScale, Vector3 fixedTransfrom, Vector3 fixedRotation, Vector3 fixedScale)
		{
			this.Attach(attachmentId, item, localPosition, rotation, localScale);
			this.map[attachmentId].transform.localPosition = fixedTransfrom;
			this.map[attachmentId].transform.localEulerAngles = fixedRotation;
			this.map[attachmentId].transform.localScale = fixedScale;
		}

		public void Attach(string attachmentId, GameObject item, Vector3 localPosition, float rotation, Vector3 localScale)
		{
			this.CreateAttachments();
			this.InitMap();
			// With an unknown id the item is left where it was.
			if (this.map.ContainsKey(attachmentId))
			{
				item.transform.SetParent(this.map[attachmentId].transform);
				item.transform.localPosition = localPosition;
				item.transform.localEulerAngles = new Vector3(0f, 0f, rotation);
				item.transform.localScale = localScale;
			}
		}

		public bool IsAttached(string attachmentId, GameObject item)
		{
			// Reads the map without building it, so before any Attach this returns false.
			return this.map.ContainsKey(attachmentId) && item.transform.parent == this.map[attachmentId].transform;
		}

		private void CreateAttachments()
		{
			// Runs only while bones is empty, so repeat calls, including those from OnValidate, do
			// not add duplicate anchors.
			if (this.root != null && this.bones != null && this.bones.Count == 0)
			{
				SkeletonUtilityBone[] componentsInChildren = this.root.GetComponentsInChildren<SkeletonUtilityBone>();
				SkeletonUtilityBone[] array = componentsInChildren;
				for (int i = 0; i < array.Length; i++)
				{
					SkeletonUtilityBone skeletonUtilityBone = array[i];
					string text = skeletonUtilityBone.name;
					int num = text.LastIndexOf("/");
					// Example: a bone named "root/hip/arm" yields an anchor named "arm".
					text = text.Substring(text.LastIndexOf("/") + 1);
					GameObject gameObject = new GameObject(text);
					// The anchor is placed at root's world position before parenting, so its
					// offset from the bone equals root's position minus the bone's.
					gameObject.transform.position = this.root.position;
					gameObject.transform.SetParent(skeletonUtilityBone.transform);
					gameObject.transform.localScale = UnityEngine.Vector3.one;
					this.bones.Add(gameObject);
				}
			}
		}

		public void ClearAttachments()
		{
			if (this.bones == null)
			{
				return;
			}
			// The map is cleared along with the anchors so that InitMap rebuilds it instead of
			// keeping destroyed objects.
			this.map.Clear();
			foreach (GameObject current in this.bones)
			{
				UnityEngine.Object.Destroy(current);
			}
			this.bones.Clear();
		}

		private void OnValidate()
		{
			this.CreateAttachments();
		}

		private void InitMap()
		{
			// Built only when empty; anchors added to bones later are not indexed until
			// ClearAttachments.
			if (this.map.Count == 0)
			{
				foreach (GameObject current in this.bones)
				{
					this.map[current.name] = current;
				}
			}
		}
	}
}
