/*
 * Serializable pair of a required item id and a QuestModel.
 */
namespace Selririx.Pocoran.Models
{
    using UnityEngine;

    [System.Serializable]
    public class PunyuQuestModel
    {
        public long requiredItemId;
        public QuestModel quest;
    }

}
