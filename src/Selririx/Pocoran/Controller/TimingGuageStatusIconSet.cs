/*
 * Shows a count as lit icons. SetStatus floors the count at zero, turns on on-icons below that
 * index and shows off-icons from that index upward.
 */
using Selririx.Framework;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// タイミングゲージの達成状況アイコン: 状態の数だけアイコンを点ける
    /// </summary>
    public class TimingGuageStatusIconSet : CustomMonoBehaviour
    {
        [SerializeField]
        GameObject[] onIcons;

        [SerializeField]
        GameObject[] offIcons;

        public int Status { get; private set; }

        public void SetStatus(int status)
        {
            // With five icons each, status 3 lights on-icons 0 to 2 and off-icons 3 and 4. A
            // negative status acts as 0.
            Status = Mathf.Max(0, status);
            for (int i = 0; i < onIcons.Length; i++)
            {
                onIcons[i].SetActive(i < Status);
            }
            for (int i = 0; i < offIcons.Length; i++)
            {
                offIcons[i].SetActive(i >= Status);
            }
        }
    }
}
