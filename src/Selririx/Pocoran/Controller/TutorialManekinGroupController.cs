/*
 * Lays sample mannequins in a row and centers the tapped one. SetInfos builds a slot for each
 * master entry that has a mannequin under the same index, then selects the first slot. Select sets
 * which slot is centerManekin and moves every slot's place along x.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 最初のアバター選びで見本のまねきんを横に並べ、タッチしたものを真ん中(選択中)にする
	/// </summary>
	public class TutorialManekinGroupController : CustomMonoBehaviour
	{
		/// <summary>並べたまねきん一体分</summary>
		public class Slot
		{
			public int index;
			public ManekinController manekin;
			public Transform place;
		}

		/// <summary>まねきんの間隔</summary>
		public float interval = 3f;

		/// <summary>真ん中(選択中)のまねきん</summary>
		public Slot centerManekin;

		private readonly List<Slot> slots = new List<Slot>();

		/// <summary>見本のデータとまねきんを受け取って並べる</summary>
		public void SetInfos(TutorialManekinObject master, Dictionary<int, ManekinController> manekins)
		{
			slots.Clear();
			centerManekin = null;
			for (int i = 0; i < master.datas.Count; i++)
			{
				ManekinController manekin;
				// Keys come from positions in master.datas. A missing or null entry leaves a gap,
				// so a slot's index can differ from its position in slots.
				if (!manekins.TryGetValue(i, out manekin) || manekin == null) continue;

				var place = new GameObject("Manekin" + i).transform;
				place.SetParent(transform, false);
				manekin.Put(place, true, null, 0);

				var slot = new Slot { index = i, manekin = manekin, place = place };
				slots.Add(slot);
				// A click on the place object selects by slot.index, and the subscription ends
				// with the place object.
				GetOrAddComponent<ObservablePointerClickTrigger>(place.gameObject)
					.OnPointerClickAsObservable()
					.Subscribe(_ => Select(slot.index))
					.AddTo(place.gameObject);
			}
			if (slots.Count > 0)
			{
				Select(slots[0].index);
			}
		}

		/// <summary>index のまねきんを真ん中にする</summary>
		public void Select(int index)
		{
			// The lookup is by index, not list position; unknown indices are ignored.
			Slot selected = slots.Find(a => a.index == index);
			if (selected == null) return;
			centerManekin = selected;
			int center = slots.IndexOf(selected);
			for (int i = 0; i < slots.Count; i++)
			{
				// Offset is counted from the selected slot's list position. With three slots, the
				// middle one selected and interval 3, x is -3, 0 and 3.
				slots[i].place.localPosition = new Vector3((i - center) * interval, 0f, 0f);
			}
		}
	}
}
