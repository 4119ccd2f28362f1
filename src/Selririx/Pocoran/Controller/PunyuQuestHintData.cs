/*
 * Serializable data holder pairing a numeric id with hint text.
 */
namespace Selririx.Pocoran.Controller
{
    [System.Serializable]
    public class PunyuQuestHintData
    {
        public long id;

        public string text;
    }
}
