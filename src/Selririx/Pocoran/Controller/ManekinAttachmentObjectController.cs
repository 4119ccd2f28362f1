/*
 * Stores one attachment's placement relative to a named attachment point and reapplies it to a
 * manekin. Commit records the parent's name as the id, plus local position, z rotation and scale.
 * Attach passes these to the manekin's attachment point controller unless the object is already
 * attached there; with isFixParent it then moves the object to its grandparent's world position
 * with zero world rotation.
 */
using Selririx.Framework;
using System;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	public class ManekinAttachmentObjectController : CustomMonoBehaviour
	{
		public string attachmentId;

		public Vector3 localPosition;

		public float rotation;

		public Vector3 localScale;

		public bool isFixParent;

		public void Commit()
		{
			// The object must sit directly under the anchor whose name is the attachment id.
			this.attachmentId = base.transform.parent.name;
			this.localPosition = base.transform.localPosition;
			this.rotation = base.transform.localEulerAngles.z;
			this.localScale = base.transform.localScale;
		}

		public void Attach(ManekinController manekin)
		{
			if (!this.IsAttached(manekin))
			{
				manekin.AttachmentController.Attach(this.attachmentId, base.gameObject, this.localPosition, this.rotation, this.localScale);
				if (this.isFixParent)
				{
					base.transform.position = base.transform.parent.parent.position;
					base.transform.eulerAngles = Vector3.zero;
				}
			}
		}

		public void Detach(Transform parent)
		{
			base.transform.SetParent(parent);
		}

		public void Destroy()
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}

		public bool IsAttached(ManekinController manekin)
		{
			return manekin.AttachmentController.IsAttached(this.attachmentId, base.gameObject);
		}
	}
}
