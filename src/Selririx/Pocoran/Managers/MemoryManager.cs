/*
 * Samples Mono heap and total allocated memory every frame and draws the figures at the top-left
 * of the screen in kilobytes, with the percentage used.
 */
using UnityEngine;
using Selririx.Framework;

namespace Selririx.Pocoran.Managers
{
    public class MemoryManager : ApplicationMonoBehaviour<Selririx.Pocoran.Managers.MemoryManager>
    {
        private uint monoUsed = 0;
        private uint monoSize = 0;
        private uint totalUsed = 0;
        private uint totalSize = 0;
    
        // Update is called once per frame
        void Update ()
        {
            monoUsed = Profiler.GetMonoUsedSize();
            monoSize = Profiler.GetMonoHeapSize();
            totalUsed = Profiler.GetTotalAllocatedMemory();
            totalSize = Profiler.GetTotalReservedMemory();
        }
        void OnGUI() {
            // The 100.0 factor makes the division double, so 512 used of 2048 bytes shows 25.0%.
            // The kb values use integer division, so 1500 bytes shows as 1 kb.
            GUI.Label(new Rect(0f, 0f, 200f, 50f), string.Format("mono:{0}/{1} kb({2:f1}%)\ntotal:{3}/{4} kb({5:f1}%)\n", new object[]
            {
                monoUsed/1024,
                monoSize/1024,
                (100.0*monoUsed/monoSize),
                totalUsed/1024,
                totalSize/1024,
                (100.0*totalUsed/totalSize)
            }));
         }
    }
}
