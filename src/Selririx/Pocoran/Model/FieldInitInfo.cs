/*
 * Gathers what a field needs in order to load: its id, foreground bundle, background image grid,
 * mapped objects, event point total, bosses and additional areas.
 */
using System;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// APIに渡すフィールドの情報クラス
    /// </summary>
	[Serializable]
    public class FieldInitInfo
    {
        public long fieldId;
        public string foregroundBundleId;
        public BackgroundImageInfo backgroundImageInfo;
        public string matchingRoomKey;
        public MappedFieldObject[] mappedFieldObjects;
        public long eventPointTotal;
        public RaidBoss[] bosses;
        public AdditionalArea[] additionalAreas;
        /// <summary>
        /// autoPlayInfo and responseLostFieldObjectIds start non-null, so if they are not
        /// overwritten they remain a default object and an empty array rather than null.
        /// </summary>
        public AutoPlayInfo autoPlayInfo = new AutoPlayInfo();
        public long[] responseLostFieldObjectIds = new long[0];

        /// <summary>
        /// The scene bundle id is the foreground id plus "_unity"; for example "abc" gives
        /// "abc_unity", while SceneName stays "abc".
        /// </summary>
        public string ForegroundSceneBundleId
        {
            get { return foregroundBundleId + "_unity"; }
        }

        public string SceneName
        {
            get { return foregroundBundleId; }
        }

        public override string ToString()
        {
            return string.Format("[FieldInitInfo: fieldId={0}, foregroundBundleId={1}, backgroundImageInfo={2}", this.fieldId, this.foregroundBundleId, this.backgroundImageInfo);
        }
    }
}
