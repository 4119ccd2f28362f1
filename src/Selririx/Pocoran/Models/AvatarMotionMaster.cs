/*
 * Picks one avatar motion for a key and an outfit from the asset's list of motion records. On
 * first use, GetAnimations calls Init, which groups the list by key into motions and sorts each
 * group by priority, highest first. GetAnimations then keeps the group entries whose attributes
 * the outfit has. GetAnimation narrows those to the top priority and draws one by rate-weighted
 * random choice.
 */
namespace Selririx.Pocoran.Models
{
    using System.Collections.Generic;
    using UnityEngine;

    public class AvatarMotionMaster : ListingScriptableObject<AvatarMotionMasterData>
    {
        public Dictionary<string, List<AvatarMotionMasterData>> motions = new Dictionary<string, List<AvatarMotionMasterData>>();
        bool _init = false;

        /// <summary>
        /// Returns null when the outfit is null, the key is unknown, no entry matches, or every
        /// remaining entry has a rate of zero or less. Example: matches with priorities 5, 5, 3 and
        /// rates 2, 1, 4 keep the two priority-5 entries, and the weight list then holds the first
        /// twice and the second once, giving chances of 2/3 and 1/3.
        /// </summary>
        public AvatarMotionMasterData GetAnimation(string key, UserOutfit outfit)
        {
            AvatarMotionMasterData  data = null;
            List<AvatarMotionMasterData> sortData = this.GetAnimations(key, outfit);

            if (sortData != null && sortData.Count > 0)
            {

                if (sortData.Count == 1)
                {
                    return sortData[0];
                }
                else
                {
                    int max = int.MinValue;
                    for (int i = 0; i < sortData.Count; ++i)
                    {
                        max = Mathf.Max(sortData[i].GetPriority(), max);
                    }
                    sortData = sortData.FindAll(a => a.GetPriority() == max);
                }

                // weight random
                if(sortData.Count == 1)
                {
                    return sortData[0];
                }
                else
                {
                    List<AvatarMotionMasterData> weightList = new List<AvatarMotionMasterData>();
                    for (int i = 0; i < sortData.Count; ++i)
                    {
                        AvatarMotionMasterData _data = sortData[i];
                        // Each entry is added rate times, so Random.Range over the list, whose int
                        // upper bound is exclusive, picks it in proportion to its rate.
                        for (int j = 0; j<_data.rate; ++j)
                        {
                            weightList.Add(_data);
                        }
                    }
                    if (weightList.Count > 0)
                    {
                        return weightList[UnityEngine.Random.Range(0, weightList.Count)];
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Returns null for a null outfit or an unknown key; otherwise it returns a new list, which
        /// may be empty.
        /// </summary>
        public List<AvatarMotionMasterData> GetAnimations(string key, UserOutfit outfit)
        {
            if (!_init)
            {
                Init();
            }

            List<AvatarMotionMasterData> datas = null;

            if (outfit != null)
            {
                List<string> attributes = outfit.GetAttributes();

                if (motions.ContainsKey(key))
                {
                    datas = motions[key].FindAll(delegate (AvatarMotionMasterData a)
                    {
                        // An entry matches when all its attributes are among the outfit's, so an
                        // entry with an empty attribute list matches any outfit.
                        return a.GetAttribures().TrueForAll(m => attributes.Contains(m));
                    });
                }
            }

            return datas;
        }

        public List<AvatarMotionMasterData> GetAnimations(long itemId)
        {
            if (!_init)
            {
                Init();
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the groups from datas, so a second call picks up changes to datas. List.Sort is
        /// not stable, so entries with equal priority may come out in any order.
        /// </summary>
        public void Init()
        {
            _init = false;

            motions.Clear();
            foreach (AvatarMotionMasterData data in this.datas)
            {
                if (!motions.ContainsKey(data.key))
                {
                    motions[data.GetKey()] = new List<AvatarMotionMasterData>();
                }
                motions[data.GetKey()].Add(data);
            }

            foreach (KeyValuePair<string, List<AvatarMotionMasterData>> data in motions)
            {
                // sort desc
                motions[data.Key].Sort((x, y) => y.GetPriority() - x.GetPriority());
            }
            _init = true;
        }
    }
}
