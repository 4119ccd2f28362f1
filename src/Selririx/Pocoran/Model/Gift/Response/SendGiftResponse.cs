/*
 * A serializable class that declares no fields or members.
 */
using System;
using UnityEngine;

namespace Selririx.Pocoran.Model.Gift.Response{
	[Serializable]
	public class SendGiftResponse{

	}
}
