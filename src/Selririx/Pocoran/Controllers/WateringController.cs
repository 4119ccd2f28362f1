/*
 * Handles watering a friend's garden: Watering starts a coroutine that sends the request and waits
 * for success or failure. On success it plays an effect prefab under wateringRect until its
 * Animation stops, then spawns the status gain and any obtained items at the effect's position
 * through CollectibleManager. onSuccess runs inside the request's success callback, before the
 * effect starts, and onAnimationComplete runs at the end in both the success and the failure case.
 */
using System.Collections;
using Selririx.Framework;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UnityEngine;

namespace Selririx.Pocoran.Controllers
{
    public class WateringController : CustomMonoBehaviour
    {
        public GameObject wateringEffectPrefab;
        public RectTransform wateringRect;

        public void Watering(long userId, System.Action onSuccess, System.Action onAnimationComplete)
        {
            StartCoroutine(InnerWatering(userId, onSuccess, onAnimationComplete));
        }

        private IEnumerator InnerWatering(long userId, System.Action onSuccess, System.Action onAnimationComplete)
        {
            UserActivityResponse response = null;
            bool failed = false;
            var dao = new FriendWateringResponseDao();
            dao.RequestWatering(userId, success =>
            {
                response = success;
                onSuccess();
            }, error =>
            {
                Debug.Log("ERROR");
                failed = true;
            });

            // Waits until either callback has run; a response still null afterwards means the
            // request failed.
            yield return new WaitWhile(() => response == null && !failed);
            if (response == null)
            {
                // On failure no effect plays, but onAnimationComplete is still called so the
                // caller can continue.
                if (onAnimationComplete != null) onAnimationComplete();
                yield break;
            }

            GameObject wateringInstance = GameObject.Instantiate(wateringEffectPrefab);
            // Passing false keeps the prefab's local layout relative to the rect instead of its
            // world position.
            wateringInstance.transform.SetParent(wateringRect, false);
            Animation effectAnim = wateringInstance.GetComponent<Animation>();
            effectAnim.Play();
            ParticleSystem[] particleSystemArray = wateringInstance.GetComponentsInChildren<ParticleSystem>();
            foreach (var p in particleSystemArray)
            {
                p.Play();
            }
            // Rewards appear only after the effect animation has finished playing.
            yield return new WaitWhile(() =>
            {
                return wateringInstance.GetComponent<Animation>().isPlaying;
            });
            
            Vector3 position = wateringInstance.gameObject.transform.position;
            SingletonMonoBehaviour<CollectibleManager>.Instance.GetStatusGain(position, response.result.statusGain);
            if (!response.result.obtainedCommodity.IsNullOrEmpty())
            {
                // Each obtained commodity spawns one collectible with its item id and quantity.
                for (int i = 0; i < response.result.obtainedCommodity.Count; i++)
                {
                    OwnedCommodity getItem = response.result.obtainedCommodity[i];
                    SingletonMonoBehaviour<CollectibleManager>.Instance.GetItem<ItemModelAvailable>(position, getItem.itemId, getItem.quantity, null, true);
                }
            }

            Destroy(wateringInstance.gameObject);
            if (onAnimationComplete != null) onAnimationComplete();
        }
    }
}
