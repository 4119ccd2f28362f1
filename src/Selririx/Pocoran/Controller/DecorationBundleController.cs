/*
 * Chooses one decoration bundle by the field's event point total, loads its "<id>_prefab"
 * GameObject through SingleAssetBundleManager, and instantiates it under this object at the local
 * origin. An empty list loads nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using System.Linq;
using UniRx;

namespace Selririx.Pocoran.Controller
{
	public class DecorationBundleController : CustomMonoBehaviour
	{

		public List<DecorationBundleInfo> bundles = new List<DecorationBundleInfo>();

		[System.Serializable]
		public class DecorationBundleInfo
		{
			public long threshold;
			public string id;
		}

		public void Initialize(
			FieldInitInfo info
		)
		{
			// Takes the first bundle whose threshold is at least the total, or the last bundle
			// otherwise. With thresholds 100 and 500, a total of 300 picks the second bundle, and
			// so does a total of 800.
			var target = bundles.Where( ( b, i ) => info.eventPointTotal <= b.threshold || i == bundles.Count - 1 ).FirstOrDefault();

			if ( target != null )
			{
				SingleAssetBundleManager.Instance.Load<GameObject>( target.id + "_prefab" ).Subscribe(
					go => {
				
						var decorationGO = Instantiate( go ) as GameObject;
						decorationGO.transform.SetParent( transform );
						decorationGO.transform.localPosition = Vector3.zero;

					}
				)
				.AddTo( gameObject ); // 子の破棄と一緒に通信の依頼も Unsubscribe
			}
		}

	}
}
