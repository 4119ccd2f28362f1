/*
 * Plays Spine animations on a mannequin, choosing each motion from ManekinMotionModel lookups by
 * key, by item ID and by the current outfit. Keys registered with SetForceExecuteAnimation bypass
 * that lookup and play a fixed animation name instead. For shop previews, CreateShopMotionContext
 * builds a map from key to the highest-priority motion among an outfit's items. ShopPosing then
 * uses that map to drop a clicked item's motions that would displace a stronger one, plays a
 * survivor after "Stop", and queues a looping Stand when the motion does not loop.
 */
using Selririx.Framework;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using Spine;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
  [RequireComponent(typeof(SkeletonAnimation))]
  public class ManekinAnimationController : CustomMonoBehaviour
  {
    /// <summary>
    /// Members are turned into lookup keys with ToString(), so renaming one changes the key that is
    /// searched for.
    /// </summary>
    public enum Key
    {
      Stand,
      Taiki,
      Run,
      Kigae
    }

    public SkeletonAnimation manekin;

    private UserOutfit outfit;

    /// <summary>
    /// Motion name from the last call to the private model-based SetAnimation; ShopPosing leaves
    /// this motion out of its Kigae candidates. The forced path and AddAnimation do not update it.
    /// </summary>
    private string beforeAnimation;

    /// <summary>
    /// Maps a motion key to a Spine animation name that SetAnimation(string) plays instead of a
    /// model lookup; setting the same key again overwrites the earlier name.
    /// </summary>
    private Dictionary<string, string> forceAnimationSet = new Dictionary<string, string>();

    /// <summary>
    /// Fetched lazily on first use; RequireComponent keeps a SkeletonAnimation on the same
    /// GameObject.
    /// </summary>
    public SkeletonAnimation Manekin
    {
      get
      {
        if (this.manekin == null)
        {
          this.manekin = base.GetComponent<SkeletonAnimation>();
        }
        return this.manekin;
      }
    }

    public void SetForceExecuteAnimation(string key, string animationName)
    {
      this.forceAnimationSet[key] = animationName;
    }

    public bool RemoveForceExecuteAnimation(string key)
    {
      return this.forceAnimationSet.Remove(key);
    }

    public void ClearForceExecuteAnimation()
    {
      this.forceAnimationSet.Clear();
    }

    public void SetOutfit(UserOutfit outfit)
    {
      this.outfit = outfit;
    }

    public void StopAnimation()
    {
      this.Manekin.state.ClearTracks();
    }

    public List<ManekinMotionModel> GetAnimations(string key)
    {
      return ManekinMotionModel.GetAnimations(key, this.outfit);
    }

    public ManekinMotionModel GetAnimation(string key, bool isForcePlayAttribute = false, bool isForceRandomAnim = false)
    {
      return ManekinMotionModel.GetAnimation(key, this.outfit, isForcePlayAttribute, isForceRandomAnim);
    }

    public List<ManekinMotionModel> GetAnimations(long itemId)
    {
      return ManekinMotionModel.GetAnimations(itemId);
    }

    /// <summary>
    /// Queues the motion behind whatever is on the track, with zero delay; null data does nothing
    /// and registers no callback. On a looping entry Spine raises Complete at the end of every
    /// loop, so onComplete can run more than once.
    /// </summary>
    public void AddAnimation(ManekinMotionModel data, int trackIndex = 0, bool loop = false, Action onComplete = null)
    {
      if (data != null)
      {
        TrackEntry trackEntry = this.Manekin.state.AddAnimation(trackIndex, data.Motion, loop, 0f);
        if (onComplete != null)
        {
          trackEntry.Complete += delegate (Spine.AnimationState state, int tI, int loopCount)
          {
            onComplete();
          };
        }
      }
    }

    /// <summary>
    /// A forced entry for the key wins: it plays the stored name directly and ignores
    /// isForceComplete, both model flags and beforeAnimation.
    /// </summary>
    public void SetAnimation(string key, int trackIndex = 0, bool loop = false, Action onComplete = null, bool isForceComplete = false, bool isForcePlayAttribute = false, bool isForceRandomAnim = false)
    {
      if (this.forceAnimationSet.ContainsKey(key))
      {
        TrackEntry trackEntry = this.Manekin.state.SetAnimation(trackIndex, this.forceAnimationSet[key], loop);
        if (onComplete != null)
        {
          trackEntry.Complete += delegate (Spine.AnimationState state, int tI, int loopCount)
          {
            onComplete();
          };
        }
      }
      else
      {
        this.SetAnimation(this.GetAnimation(key, isForcePlayAttribute, isForceRandomAnim), trackIndex, loop, onComplete, isForceComplete);
      }
    }

    /// <summary>
    /// With isForceComplete the callback goes to SetAnimationEx instead of being attached to
    /// Complete here.
    /// </summary>
    private void SetAnimation(ManekinMotionModel data, int trackIndex = 0, bool loop = false, Action onComplete = null, bool isForceComplete = false)
    {
      if (data != null)
      {
        this.beforeAnimation = data.Motion;
        if (isForceComplete)
        {
          this.Manekin.SetAnimationEx(trackIndex, data.Motion, loop, onComplete);
        }
        else
        {
          TrackEntry trackEntry = this.Manekin.state.SetAnimation(trackIndex, data.Motion, loop);
          if (onComplete != null)
          {
            trackEntry.Complete += delegate (Spine.AnimationState state, int tI, int loopCount)
            {
              onComplete();
            };
          }
        }
      }
    }

    public void AddAnimation(string key, int trackIndex = 0, bool loop = false, Action onComplete = null)
    {
      this.AddAnimation(this.GetAnimation(key, false, false), trackIndex, loop, onComplete);
    }

    /// <summary>
    /// A null outfit, null items or zero items give an empty map. Otherwise each item contributes
    /// only its top-priority motion, and per key the higher priority wins. Example: item A tops
    /// with key "Pose" at priority 3 and item B with "Pose" at 5, so the map holds B for "Pose". On
    /// equal priority the earlier item is kept.
    /// </summary>
    public Dictionary<string, ManekinMotionModel> CreateShopMotionContext(UserOutfit outfit)
    {
      Dictionary<string, ManekinMotionModel> dictionary = new Dictionary<string, ManekinMotionModel>();
      if (outfit == null || outfit.items == null || outfit.items.Count == 0)
      {
        return dictionary;
      }
      outfit.items.ForEach(delegate (UserOutfitData a)
      {
        List<ManekinMotionModel> animations = this.GetAnimations(a.itemId);
        if (animations != null && animations.Count != 0)
        {
          // The negated difference sorts in descending order, e.g. priorities 2, 7, 4 become 7, 4,
          // 2, so index 0 is the highest.
          animations.Sort((ManekinMotionModel f, ManekinMotionModel b) => -(f.priority - b.priority));
          ManekinMotionModel topMotion = animations[0];
          if (!string.IsNullOrEmpty(topMotion.Key))
          {
            ManekinMotionModel registeredMotion = null;
            if ((dictionary.TryGetValue(topMotion.Key, out registeredMotion) && registeredMotion.Priority < topMotion.Priority) || registeredMotion == null)
            {
              dictionary[topMotion.Key] = topMotion;
            }
          }
        }
      });
      return dictionary;
    }

    public void ShopPosing(long itemId, Dictionary<string, ManekinMotionModel> context = null)
    {
      Dictionary<string, ManekinMotionModel> dictionary = context;
      List<ManekinMotionModel> animations = this.GetAnimations(itemId);
      ManekinMotionModel motion;
      if (animations.Count > 0)
      {
        ManekinMotionModel currentMotion;
        // A motion stays if it has no key, there is no context, its key is not in the context, it
        // outranks the stored motion, or it is that same motion. Example: the context holds "Pose"
        // at priority 5, so this item's "Pose" motion at priority 3 is dropped unless its Motion
        // matches.
        List<ManekinMotionModel> candidates = animations.FindAll((ManekinMotionModel a) => string.IsNullOrEmpty(a.Key) || dictionary == null || !dictionary.TryGetValue(a.Key, out currentMotion) || currentMotion.priority < a.priority || currentMotion.Motion == a.Motion);
        if (candidates.Count == 0)
        {
          return;
        }
        // The int overload of Random.Range excludes its upper bound, so every index from 0 to
        // Count-1 can be chosen.
        motion = ((candidates.Count != 1) ? candidates[UnityEngine.Random.Range(0, candidates.Count)] : candidates[0]);
        // Writing the choice back lets later calls with the same context see this item's motion as
        // the current holder of its key.
        if (dictionary != null && !string.IsNullOrEmpty(motion.Key))
        {
          dictionary[motion.Key] = motion;
        }
      }
      else
      {
        // With no item motions, any Kigae motion except the last one played is used, so the same
        // change motion does not repeat twice in a row.
        List<ManekinMotionModel> kigaeMotions = this.GetAnimations(ManekinAnimationController.Key.Kigae.ToString()).FindAll((ManekinMotionModel a) => a.Motion != this.beforeAnimation);
        if (kigaeMotions.Count == 0)
        {
          return;
        }
        motion = kigaeMotions[UnityEngine.Random.Range(0, kigaeMotions.Count)];
      }
      // "Stop" is resolved like any other key, forced entries included; the next call replaces it
      // on track 0 and sets beforeAnimation to the chosen motion.
      this.SetAnimation("Stop", 0, false, null, false, false, false);
      this.SetAnimation(motion, 0, motion.Loop, null, false);
      // A one-shot motion is followed by a queued looping Stand so the mannequin returns to idle.
      if (!motion.Loop)
      {
        this.AddAnimation(ManekinAnimationController.Key.Stand.ToString(), 0, true, null);
      }
    }

    public void Stand()
    {
      this.SetAnimation(ManekinAnimationController.Key.Stand.ToString(), 0, true, null, false, false, false);
    }

    public void Run()
    {
      this.SetAnimation(ManekinAnimationController.Key.Run.ToString(), 0, true, null, false, false, false);
    }
  }
}
