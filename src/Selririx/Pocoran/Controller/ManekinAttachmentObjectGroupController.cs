/*
 * Groups the attachment objects of one item id. Commit records each child's placement, and Combine
 * then pulls every child under this object and renames it, e.g. itemId 12 gives "12_Option". Init
 * and Separate do the reverse, sending each child to its recorded point on an attachment point
 * controller; Init also keeps the group alive across scene loads.
 */
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	public class ManekinAttachmentObjectGroupController : CustomMonoBehaviour
	{
		public ManekinAttachmentPointController attachmentController;

		public List<ManekinAttachmentObjectController> items;

		public long itemId;

		public bool Enable
		{
			get
			{
				// True only when every item is active, so an empty list also reads as true.
				return this.items.TrueForAll((ManekinAttachmentObjectController item) => item.gameObject.activeSelf);
			}
			set
			{
				foreach (ManekinAttachmentObjectController current in this.items)
				{
					current.gameObject.SetActive(value);
				}
			}
		}

		/// <summary>
		/// Children are destroyed one by one because after Init they no longer sit under this
		/// object.
		/// </summary>
		public void Destroy()
		{
			foreach (ManekinAttachmentObjectController current in this.items)
			{
				UnityEngine.Object.Destroy(current.gameObject);
			}
			this.items.Clear();
			UnityEngine.Object.Destroy(base.gameObject);
		}

		public void Init(ManekinAttachmentPointController attachmentController)
		{
			UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
			this.attachmentController = attachmentController;
			foreach (ManekinAttachmentObjectController current in this.items)
			{
				attachmentController.Attach(current.attachmentId, current.gameObject, current.localPosition, current.rotation, current.localScale);
			}
		}

		public void Commit()
		{
			foreach (ManekinAttachmentObjectController current in this.items)
			{
				current.Commit();
			}
			// Combine has to come after Commit, since Commit reads each parent's name; combining
			// first would record this group's name as every id.
			this.Combine();
		}

		public void Combine()
		{
			foreach (ManekinAttachmentObjectController current in this.items)
			{
				current.transform.SetParent(base.transform);
			}
			base.gameObject.name = this.itemId + "_Option";
		}

		public void Separate()
		{
			// The controller is looked up among ancestors only when none is stored; if none is
			// found, nothing moves.
			if (this.attachmentController == null)
			{
				this.attachmentController = base.GetComponentInParent<ManekinAttachmentPointController>();
			}
			if (this.attachmentController != null)
			{
				this.Init(this.attachmentController);
			}
		}

		/// <summary>
		/// The new child gets an empty "Item" object and a zero local transform; its id and
		/// placement stay empty until Commit.
		/// </summary>
		public void CreateItem()
		{
			GameObject gameObject = new GameObject("AttachmentObject", new Type[]
			{
				typeof(ManekinAttachmentObjectController)
			});
			GameObject itemObject = new GameObject("Item");
			itemObject.transform.SetParent(gameObject.transform);
			gameObject.transform.SetParent(base.transform);
			gameObject.transform.localPosition = Vector2.zero;
			gameObject.transform.localEulerAngles = Vector2.zero;
			gameObject.transform.localScale = Vector2.one;
			this.items.Add(gameObject.GetComponent<ManekinAttachmentObjectController>());
		}


	}
}
