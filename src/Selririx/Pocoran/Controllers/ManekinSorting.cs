/*
 * Keeps a mannequin's mesh sorting order in step with its isometric grid position. It first waits
 * for a MeshRenderer to appear among its children. It then recomputes the order every frame unless
 * isStopSorting is set, and the subscription is tied to that renderer's lifetime.
 */
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using System.Collections;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace Selririx.Pocoran.Controllers
{
  public class ManekinSorting : CustomMonoBehaviour
  {
    public Transform pivotTransform;

    public bool isStopSorting;

    public void Awake()
    {
      this.Initialize();
    }

    /// <summary>
    /// Runs from Awake; each extra call starts another coroutine and adds another per-frame
    /// subscription.
    /// </summary>
    public void Initialize()
    {
      base.StartCoroutine(this.InnerInit());
    }

    private IEnumerator InnerInit()
    {
      MeshRenderer meshRenderer = base.gameObject.GetComponentInChildren<MeshRenderer>();
      // Polls once per frame until a MeshRenderer exists among the children.
      while (meshRenderer == null)
      {
        meshRenderer = base.gameObject.GetComponentInChildren<MeshRenderer>();
        yield return null;
      }
      int fieldHeight = SingletonMonoBehaviour<GridManager>.Instance.FieldRange.height;
      this.UpdateAsObservable().Where((UniRx.Unit _) => !isStopSorting).Subscribe(delegate (UniRx.Unit _)
      {
        Vector3 position = this.pivotTransform.position;
        IsometricPosition isometricPosition = IsometricUtil.WorldToIsometricPoint(new Vector2(position.x, this.pivotTransform.position.y), 0);
        FieldRange fieldRange = SingletonMonoBehaviour<GridManager>.Instance.FieldRange;
        // The order drops as x+y grows and rises with z. Example: x=2, y=3, z=1, height 10 and
        // MaxX+MaxY 20 give -(50-20) = -30.
        int sortingOrder = -((isometricPosition.x + isometricPosition.y) * fieldRange.height - isometricPosition.z * (fieldRange.MaxX + fieldRange.MaxY));
        if (meshRenderer != null)
        {
          meshRenderer.sortingOrder = sortingOrder;
        }
      }).AddTo(meshRenderer);
    }
  }
}
