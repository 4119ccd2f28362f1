/*
 * A serializable per-level entry that pairs a level threshold with the renderer object and the
 * transform values that go with it.
 */
using System;
using UnityEngine;
[Serializable]
public class EnhanceAccessorySetting
{
	public long level;
	public GameObject rendererObj;
	public Vector3 attachePosition;
	public Vector3 localRotation;
	public Vector3 localScale;
}
