/*
 * Serializable quest progress entry with name, amount, current value and icon. Its serialization
 * callbacks do nothing and are virtual, so a subclass can override them.
 */
namespace Selririx.Pocoran.Models
{
    using UnityEngine;

    [System.Serializable]
    public class InProgressQuestModel : ISerializationCallbackReceiver
    {
        public string name;
        public long amount;
        public long current;
        public string icon;

        public virtual void OnBeforeSerialize()
        {
        }

        public virtual void OnAfterDeserialize()
        {
        }
    }
}
