/*
 * Creates one mannequin per prefab in prefabList when the component wakes and parks each at (100,
 * 100, 100). Each mannequin is indexed both by its list position and by the avatar id in its
 * outfit data. Callers take a mannequin by index or avatar id and give it back by index, which
 * moves it back to the parking spot.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using System.Collections.Generic;
using UnityEngine;

namespace Selririx.Pocoran.Manager
{
    public class TutorialManekinPoolManager : ApplicationMonoBehaviour<TutorialManekinPoolManager>
    {

        // 生成したいふく
        public List<TutorialManekin> prefabList = new List<TutorialManekin>();

        public List<TutorialManekin> manekinList = new List<TutorialManekin>();
        [HideInInspector]
        public Dictionary<int, TutorialManekin> manekinMap = new Dictionary<int, TutorialManekin>();

        /// <summary>
        /// Built by Intialize; if two prefabs share an outfit avatar id, only the later instance is
        /// kept here.
        /// </summary>
        private Dictionary<long, TutorialManekin> manekinAvatarIdMap = new Dictionary<long, TutorialManekin>();


        private void Awake()
        {
            base.Awake();
            Intialize();

        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Intialize()
        {
            // Calling this again clears all three collections and makes a new instance of every
            // prefab.
            manekinMap.Clear();
            manekinList.Clear();
            manekinAvatarIdMap.Clear();
            for (int i = 0; i < prefabList.Count; i++)
            {
                var original = prefabList[i];
                TutorialManekin obj = Instantiate(original);
                obj.transform.position = new Vector3(100f, 100f, 100f);
                manekinMap[i] = obj;
                manekinList.Add(obj);
                manekinAvatarIdMap[obj.tutorialManekinData.outfit.avatarId] = obj;
            }
        }

        /// <summary>
        /// マネキンを取ってくる
        /// </summary>
        public TutorialManekin GetManekin(int index)
        {
            // The entry is not removed; an index outside 0 to prefabList.Count - 1 throws
            // KeyNotFoundException.
            return manekinMap[index];
        }

        /// <summary>
        /// マネキンをIDで取ってくる
        /// </summary>
        /// <param name="avatarId">アバターID</param>
        public TutorialManekin GetManekinByAvatarId(long avatarId)
        {
            return manekinAvatarIdMap[avatarId];
        }

        /// <summary>
        /// マネキンを返却する
        /// </summary>
        public void ReturnManekin(int index, TutorialManekin tutorialManekin)
        {
            tutorialManekin.transform.position = new Vector3(100f, 100f, 100f);
            // Stores the given instance under index, replacing whatever mannequin was held there.
            manekinMap[index] = tutorialManekin;
        }
    }
}
