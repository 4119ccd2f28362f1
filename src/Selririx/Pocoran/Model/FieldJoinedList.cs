/*
 * Serializable record of a field id, its room name and the time it was exited.
 */
using System;
namespace Selririx.Pocoran.Model
{
    [System.Serializable]
    public class FieldJoinedList
    {
        public long fieldId;
        public string roomName;
        public DateTime exitAt;

        public FieldJoinedList() { }
    }
}
