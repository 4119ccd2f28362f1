/*
 * When the task component on this object reports a successful finish, this spawns one animation
 * prefab per participant under this transform and hides the matching replacement object. It waits
 * until one of those animations stops playing, then destroys them all and shows every replacement
 * object again. instanceList gates new runs and holds the spawned animations until cleanup. Each
 * setting links an action point to its prefab and replacement object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{

    public class MultiFinishTaskAnimator : MonoBehaviour
    {

        [SerializeField]
        List<MultiFinishTaskAnimatorSetting> settings;

        /// <summary>
        /// Holds the animations spawned for the current run. It is non-empty while a run is in
        /// progress.
        /// </summary>
        List<Animation> instanceList = new List<Animation>();

        private void Start()
        {
            var taskObject = GetComponent<TaskObjectBaseController>();
            if (taskObject == null)
            {
                return;
            }

            // A run starts only on a successful finish and only when no earlier run still holds
            // instances. Switch drops the wait of an earlier run if a newer one starts.
            taskObject.OnFinishTaskAsObservable
                .Where(x => x.IsSuccess && instanceList.IsNullOrEmpty())
                .Select(_ =>
                {
                    return Instantiate(taskObject);
                })
                .Switch()
                .Subscribe((animList) =>
                {

                    for (int i = 0; i < animList.Count; i++)
                    {
                        var anim = animList[i];
                        GameObject.Destroy(anim.gameObject);
                    }

                    // The replacement object of every setting is reactivated, including ones that
                    // no participant used in this run.
                    for (int i = 0; i < settings.Count; i++)
                    {
                        settings[i].animationReplaceMent.SetActive(true);
                    }

                    instanceList.Clear();
                })
                .AddTo(this.gameObject);
        }

        private System.IObservable<List<Animation>> Instantiate(TaskObjectBaseController taskObject)
        {

            // Each participant gets its own instance, matched to a setting by action point. That
            // setting's replacement object stays hidden while the instance plays.
            for (int i = 0; i < taskObject.ParticipationInfoList.Count; i++)
            {
                var info = taskObject.ParticipationInfoList[i];
                var setting = GetSettingByParticipationInfo(info);

                var instance = GameObject.Instantiate(setting.animationPrefab);
                instance.transform.SetParent(this.transform);
                instance.transform.localPosition = Vector3.zero;

                setting.animationReplaceMent.SetActive(false);

                if (instanceList == null)
                {
                    instanceList = new List<Animation>();
                }

                instanceList.Add(instance);
            }

            // This completes on the first frame where any instance is not playing. With clips of 1
            // s and 3 s, the run ends after about 1 s.
            return Observable.EveryUpdate()
                .FirstOrDefault(_ =>
                {
                    for (int i = 0; i < instanceList.Count; i++)
                    {
                        if (!instanceList[i].isPlaying)
                        {
                            return true;
                        }
                    }

                    return false;
                })
                .Select(_ =>
                {
                    return instanceList;
                });
        }

        /// <summary>
        /// Returns the first setting whose action point value equals the participant's, or null
        /// when none matches.
        /// </summary>
        private MultiFinishTaskAnimatorSetting GetSettingByParticipationInfo(ParticipationInfo info)
        {
            for (int i = 0; i < settings.Count; i++)
            {
                var setting = settings[i];
                if (setting.actionPoint.actionPoint == info.actionPoint.actionPoint)
                {
                    return setting;
                }
            }

            return null;
        }

    }

    [System.Serializable]
    public class MultiFinishTaskAnimatorSetting
    {
        public ActionPoint actionPoint;
        public Animation animationPrefab;
        public GameObject animationReplaceMent;
    }

}
