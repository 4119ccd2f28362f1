/*
 * Copies isMoveNeccessary onto the sibling TaskObjectBaseController at start. When an animator is
 * set, it fires the onTaskSuccess trigger each time a task finishes successfully.
 */
using UnityEngine;
using UniRx;

namespace Selririx.Pocoran.Controller
{
	public class TaskAnimatorComponent : Selririx.Framework.CustomMonoBehaviour
	{
		[SerializeField] Animator animator;
		[SerializeField] bool isMoveNeccessary;

		public void Start(){
			var taskObject = GetComponent<TaskObjectBaseController> ();
			taskObject.IsMoveNecessary = isMoveNeccessary;

			if (animator != null) {
				taskObject.OnFinishTaskAsObservable.Subscribe (taskResult => {
					if(taskResult.IsSuccess)
						animator.SetTrigger ("onTaskSuccess");
				});
			}
		}
	}
}
