/*
 * Holds one maze door's open state and applies it to the door's animations, obstacles and
 * enablers; Labyrinth calls Change when switches fire or a sync RPC arrives.
 */
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Controller;

namespace Selririx.Pocoran.Controllers.Quest
{
    public class LabyrinthDoor : MonoBehaviour
    {
        [SerializeField]
        private int doorId;
        [SerializeField]
        private bool isOpen;
        public int DoorId { get { return doorId; } }
        public bool IsOpen { get { return isOpen; } }

        // 使用するドア、障害物の切り替えセット
        [SerializeField]
        private UnityAnimation closeAnime;
        [SerializeField]
        private ObstacleEnabler[] closeObstacles;
        [SerializeField]
        private Enabler[] closeEnablers;
        [SerializeField]
        private UnityAnimation openAnime;
        [SerializeField]
        private ObstacleEnabler[] openObstacles;
        [SerializeField]
        private Enabler[] openEnablers;

        /// <summary>
        /// False until the first Change call, which forces that first call to apply even when the
        /// state matches.
        /// </summary>
        private bool isInit = false;

        public void Change()
        {
            Change(isOpen);
        }
        public void Change(bool isOpen)
        {
            // 初回または情報変更時以外は何もしない
            if (isInit && this.isOpen == isOpen) return;
            isInit = true;

            this.isOpen = isOpen;
            if (isOpen)
            {
                // Both animations are optional; a missing one only skips playback.
                if (openAnime != null) openAnime.Play(null);
            }
            else
            {
                if (closeAnime != null) closeAnime.Play(null);
            }

            // The close sets receive true while the door is closed and the open sets receive true
            // while it is open, so the two groups always get opposite values. All four arrays must
            // be assigned, since foreach throws on a null array.
            foreach (var o in closeObstacles) o.Change(!isOpen);
            foreach (var e in closeEnablers) e.Change(!isOpen);
            foreach (var o in openObstacles) o.Change(isOpen);
            foreach (var e in openEnablers) e.Change(isOpen);
        }

    }
}
