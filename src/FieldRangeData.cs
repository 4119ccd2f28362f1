/*
 * Empty MonoBehaviour component; its Start and Update methods do nothing.
 */
using UnityEngine;
using Selririx.Pocoran.Models;

/// <summary>移動可能エリア</summary>
public class FieldRangeData : MonoBehaviour {
	void Start () {
	}

	void Update () {
	}
}
