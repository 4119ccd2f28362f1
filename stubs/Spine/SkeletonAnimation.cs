// Stand-in for the Spine runtime for Unity (SkeletonRenderer, SkeletonAnimation, SkeletonDataAsset, AtlasAsset; global names as
// in the runtime the files were written for): keeps each track's animation and ends it after its duration on the engine's
// frames (Update), raising its events; draws nothing.
using System;
using Spine;
using UnityEngine;

namespace Spine.Unity
{
    /// <summary>The runtime's Unity namespace; the classes themselves are global in this runtime.</summary>
    public static class SpineUnityNamespace { }
}

public class AtlasAsset : ScriptableObject
{
    public TextAsset atlasFile;
    public Material[] materials;
}

public class SkeletonDataAsset : ScriptableObject
{
    public AtlasAsset[] atlasAssets;
    public TextAsset skeletonJSON;
    public float scale = 0.01f;
    public string[] fromAnimation = new string[0];
    public string[] toAnimation = new string[0];
    public float[] duration = new float[0];
    public float defaultMix;
    /// <summary>Skeleton data to use instead of reading skeletonJSON (shared between copies of a character).</summary>
    public SkeletonData copyData;
    SkeletonData skeletonData;
    AnimationStateData stateData;

    public void Reset() { skeletonData = null; stateData = null; }

    public SkeletonData SkeletonData => GetSkeletonData(true);

    public SkeletonData GetSkeletonData(bool quiet)
    {
        if (skeletonData != null) return skeletonData;
        skeletonData = copyData ?? SkeletonData.FromJson(skeletonJSON != null ? skeletonJSON.text : null, scale);
        stateData = new AnimationStateData(skeletonData) { DefaultMix = defaultMix };
        if (fromAnimation != null && toAnimation != null && duration != null)
            for (int i = 0; i < fromAnimation.Length && i < toAnimation.Length && i < duration.Length; i++)
                stateData.SetMix(fromAnimation[i], toAnimation[i], duration[i]);
        return skeletonData;
    }

    public AnimationStateData GetAnimationStateData() { GetSkeletonData(true); return stateData; }
}

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class SkeletonRenderer : MonoBehaviour
{
    public delegate void SkeletonRendererDelegate(SkeletonRenderer skeletonRenderer);
    public event SkeletonRendererDelegate OnReset;

    public SkeletonDataAsset skeletonDataAsset;
    public string initialSkinName;
    [NonSerialized] public bool valid;
    [NonSerialized] public Skeleton skeleton;
    [NonSerialized] string shippedName;

    public Skeleton Skeleton { get { if (skeleton == null) Reset(); return skeleton; } }

    /// <summary>Builds the skeleton from skeletonDataAsset; where that holds no skeleton (the asset a scene held), from the
    /// skeleton JSON that ships as Resources/Spine/&lt;object name&gt;.json when there is one (the name it had when first built:
    /// the code may rename it), else a blank skeleton.</summary>
    public virtual void Reset()
    {
        bool held = skeletonDataAsset != null && (skeletonDataAsset.copyData != null || (skeletonDataAsset.skeletonJSON != null && skeletonDataAsset.skeletonJSON.text.Length > 0));
        if (shippedName == null) shippedName = name;
        string shipped = held ? "" : Resources.Load<TextAsset>("Spine/" + shippedName).text;
        var data = shipped.Length > 0 || skeletonDataAsset == null ? SkeletonData.FromJson(shipped) : skeletonDataAsset.GetSkeletonData(false);
        skeleton = new Skeleton(data);
        if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeleton.SetSkin(initialSkinName);
        else skeleton.Skin = data.DefaultSkin;
        valid = true;
        // the mesh it would build, drawn by nothing: blank art covers what a blank sprite does (64 pixels, 100 a unit)
        var filter = GetComponent<MeshFilter>();
        if (filter != null && filter.mesh == null) filter.mesh = new Mesh { name = name, bounds = new Bounds(Vector3.zero, new Vector3(0.64f, 0.64f, 0f)) };
        OnReset?.Invoke(this);
    }

    public virtual void Awake() { if (skeleton == null) Reset(); }
    public virtual void LateUpdate() { }
}

public class SkeletonAnimation : SkeletonRenderer
{
    public delegate void UpdateBonesDelegate(SkeletonAnimation skeleton);
    public event UpdateBonesDelegate UpdateLocal, UpdateWorld, UpdateComplete;

    public float timeScale = 1;
    public bool loop;
    [NonSerialized] public Spine.AnimationState state;
    [SerializeField] string _animationName;

    public Spine.AnimationState AnimationState { get { if (state == null) Reset(); return state; } }

    /// <summary>Name of the animation on track 0; setting it starts that animation (with loop) or clears the track.</summary>
    public string AnimationName
    {
        get
        {
            if (state == null) return _animationName;
            var entry = state.GetCurrent(0);
            return entry == null ? null : entry.Animation.Name;
        }
        set
        {
            if (state == null) { _animationName = value; return; }
            if (value == AnimationName) return;
            _animationName = value;
            if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
            else state.SetAnimation(0, value, loop);
        }
    }

    public override void Reset()
    {
        base.Reset();
        var stateData = skeletonDataAsset != null && skeletonDataAsset.GetSkeletonData(true) == skeleton.Data ? skeletonDataAsset.GetAnimationStateData() : new AnimationStateData(skeleton.Data);
        state = new Spine.AnimationState(stateData);
        if (!string.IsNullOrEmpty(_animationName)) state.SetAnimation(0, _animationName, loop);
    }

    /// <summary>Advances the tracks by this frame's time.</summary>
    public virtual void Update()
    {
        if (state == null) return;
        float delta = Time.deltaTime * timeScale;
        skeleton.Update(delta);
        state.Update(delta);
        state.Apply(skeleton);
        UpdateLocal?.Invoke(this);
        skeleton.UpdateWorldTransform();
        UpdateWorld?.Invoke(this);
        UpdateComplete?.Invoke(this);
    }
}

public static class SkeletonExtensions
{
    public static void SetColor(this Skeleton skeleton, Color color) { skeleton.R = color.r; skeleton.G = color.g; skeleton.B = color.b; skeleton.A = color.a; }
}
