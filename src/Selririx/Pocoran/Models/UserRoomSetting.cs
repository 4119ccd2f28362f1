/*
 * Room setting record in which light 1 means on and any other value means off. ToggleLightState
 * flips to 1 or 0, so light = 2 counts as off and toggles to 1. IsSettingChanged reports whether a
 * requested state differs from the current one.
 */
using System;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Models
{
    [Serializable]
    public class UserRoomSetting : RecordBase
    {
        public long territoryId;
        public long light = 1;

        public bool IsLightOn
        {
            get { return light == 1; }
        }

        public bool IsSettingChanged(bool isLightOn)
        {
            return IsLightOn != isLightOn;
        }

        public void ToggleLightState()
        {
            light = IsLightOn ? 0 : 1;
        }
    }
}
