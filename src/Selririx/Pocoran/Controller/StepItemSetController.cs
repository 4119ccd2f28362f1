/*
 * Groups step items and assigns result cases to them, either at random or from a stored list. It
 * turns the first tap on any item into that item's selection sequence. While waiting for that tap
 * it reports true through its switch notifier, and it reports false once the tap arrives.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
    public class StepItemSetController : Selririx.Framework.CustomMonoBehaviour, ISwitchNotifier
    {
        public System.IObservable<bool> OnSwitchAsObservable
        {
            get
            {
                return selecting;
            }
        }

        [SerializeField]
        private List<StepItemController> stepItems;

        private BooleanNotifier selecting = new BooleanNotifier(false);

        public void SetRandomResultCase()
        {
            if (stepItems == null || stepItems.Count == 0)
            {
                Debug.LogError("step items is not setting");
                return;
            }

            // The number of enum names bounds the random cast below, and integer Random.Range
            // excludes its upper bound. With three names the drawn values are 1 or 2, so the
            // underlying value 0 is never drawn.
            var stepResultCouts = System.Enum.GetNames(typeof(StepResultCase)).Length;

            if (stepItems.Count > 1)
            {
                // One randomly chosen index is set to Miss, and every other item gets a random
                // case.
                var missIndex = Random.Range(0, stepItems.Count);
                for (int i = 0; i < stepItems.Count; i++)
                {
                    if (i == missIndex)
                    {
                        stepItems[i].AssignedResult = StepResultCase.Miss;
                        continue;
                    }
                    stepItems[i].AssignedResult = (StepResultCase)Random.Range(1, stepResultCouts);
                }
            }
            else
            {
                stepItems[0].AssignedResult = (StepResultCase)Random.Range(1, stepResultCouts);
            }
        }

        public void SetResultCase(List<StepResultCase> results)
        {
            if (stepItems == null || stepItems.Count == 0)
            {
                Debug.LogError("step items is not setting");
                return;
            }

            var records = results;
            // List entries beyond the number of items are skipped, and items beyond the list's
            // length keep their previous result.
            for (int i = 0; i < records.Count; i++)
            {
                if (stepItems.Count > i)
                {
                    stepItems[i].AssignedResult = records[i];
                }
            }
        }

        public List<StepResultCase> GetResultCase()
        {
            return stepItems.Select(x => x.AssignedResult).ToList();
        }

        public System.IObservable<StepItemController> SelectedAsObservable()
        {
            // FirstOrDefault keeps only the first tap across all items. Switch then follows the
            // tapped item's selection, which emits once its paired action finishes.
            return stepItems.Select(x => x.OnTapAsObservable())
                .Merge()
                .FirstOrDefault()
                .DoOnSubscribe(() =>
                {
                    selecting.Value = true;
                })
                .Do(_ =>
                {
                    selecting.Value = false;
                })
                .Select(x => x.SelectAsObservable())
                .Switch();
        }
    }
}
