/*
 * Copies the serialized sorting layer name and order onto this object's Renderer once, at Start.
 */
using UnityEngine;

public class ParticleSortingLayerSetter : MonoBehaviour {

  [SerializeField]
  private int _sortingOrder;

  [SerializeField]
  private string _sortingLayerName="Default";

  void Start() {
    Renderer rend = GetComponent<Renderer>();
    rend.sortingLayerName = _sortingLayerName;
    rend.sortingOrder = _sortingOrder;
  }

}
