/*
 * Shows the marks for the current step item while the sibling StepItemSetController is switched
 * on, and hides them when it is switched off. The StepTaskObjectController comes from the
 * inspector or, failing that, from a parent. Without it, or without a StepItemSetController, no
 * subscription is made. Show records the array it activated in currentMarks, so Hide turns off
 * exactly that set.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;

namespace Selririx.Pocoran.Controller
{
    public class StepTaskMarker : Selririx.Framework.CustomMonoBehaviour
    {
        [SerializeField] StepTaskObjectController stepTaskObjectController;
        [SerializeField] StepMarkSet [] stepMarkSets;
        GameObject[] currentMarks;

        void Start(){

            if (stepTaskObjectController == null) {
                stepTaskObjectController = this.GetComponentInParent<StepTaskObjectController>();
                if (stepTaskObjectController == null)
                    return;
            }

            var setC = GetComponent<StepItemSetController>();
            if (setC != null) {
                setC.OnSwitchAsObservable.Subscribe(selecting => {
                    if(selecting){
                        var s = stepTaskObjectController.CurrentStepItem;

                        // With no current step item, the first set is shown. Otherwise the first
                        // set whose stepItem matches is shown. If none matches, nothing is shown
                        // and currentMarks keeps the previous set.
                        if(s == null){
                            Show (stepMarkSets[0].marks);
                        }else{
                            for (int i = 0; i < stepMarkSets.Length; i++) {
                                var stepMarkSet = stepMarkSets[i];
                                if(stepMarkSet.stepItem != s)
                                    continue;

                                Show (stepMarkSet.marks);
                                break;
                            }
                        }
                    }else{
                        Hide ();
                    }
                });
            }
        }

        void Show(GameObject [] marks){
            currentMarks = marks;
            foreach (var mark in marks) {
                mark.gameObject.SetActive (true);
            }
        }

        void Hide(){
            if (currentMarks != null) {
                foreach (var mark in currentMarks) {
                    mark.gameObject.SetActive (false);
                }
            }
        }


        /// <summary>
        /// Pairs a step item with the marks to show for it. It is serializable so the pairs can be
        /// edited in the inspector.
        /// </summary>
        [System.Serializable]
        class StepMarkSet{
            public StepItemController stepItem;
            public GameObject [] marks;
        }
    }
}
