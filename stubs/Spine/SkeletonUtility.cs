// Stand-in for the Spine runtime for Unity (SkeletonUtility, SkeletonUtilityBone): spawns one object a bone under a root
// object and keeps each bone object on its bone's position; draws nothing.
using System;
using System.Collections;
using Spine;
using UnityEngine;

[RequireComponent(typeof(SkeletonRenderer))]
public class SkeletonUtility : MonoBehaviour
{
    SkeletonRenderer renderer_;
    public SkeletonRenderer skeletonRenderer
    {
        get { if (renderer_ == null) renderer_ = GetComponent<SkeletonRenderer>(); return renderer_; }
        set { renderer_ = value; }
    }
    public Transform boneRoot;

    /// <summary>Makes "SkeletonUtility-Root" under this object with a child object (SkeletonUtilityBone) for each bone.</summary>
    public GameObject SpawnHierarchy(SkeletonUtilityBone.Mode mode, bool pos, bool rot, bool sca)
    {
        var skeleton = skeletonRenderer.Skeleton;
        var root = new GameObject("SkeletonUtility-Root");
        root.transform.SetParent(transform, false);
        boneRoot = root.transform;
        foreach (var bone in skeleton.Bones) SpawnBone(bone, bone.Parent == null ? root.transform : null, mode, pos, rot, sca);
        return root;
    }

    GameObject SpawnBone(Bone bone, Transform parent, SkeletonUtilityBone.Mode mode, bool pos, bool rot, bool sca)
    {
        if (parent == null)
        {
            foreach (var b in boneRoot.GetComponentsInChildren<SkeletonUtilityBone>())
                if (b.bone == bone.Parent) { parent = b.transform; break; }
            if (parent == null) parent = boneRoot;
        }
        var go = new GameObject(bone.Data.Name);
        go.transform.SetParent(parent, false);
        var ub = go.AddComponent<SkeletonUtilityBone>();
        ub.skeletonUtility = this; ub.bone = bone; ub.boneName = bone.Data.Name; ub.mode = mode;
        ub.position = pos; ub.rotation = rot; ub.scale = sca;
        go.transform.localPosition = new Vector3(bone.X, bone.Y, 0);
        return go;
    }

    /// <summary>SpawnHierarchy over a frame, handing the root to onComplete.</summary>
    public IEnumerator SpawnHierarchyAsync(SkeletonUtilityBone.Mode mode, bool pos, bool rot, bool sca, Action<GameObject> onComplete)
    {
        yield return null;
        var root = SpawnHierarchy(mode, pos, rot, sca);
        onComplete?.Invoke(root);
    }
}

public class SkeletonUtilityBone : MonoBehaviour
{
    public enum Mode { Follow, Override }
    public string boneName;
    public Mode mode;
    public bool position = true, rotation = true, scale = true;
    [NonSerialized] public Bone bone;
    [NonSerialized] public SkeletonUtility skeletonUtility;

    void Update()
    {
        // Only Follow mode acts here: it copies the bone's X and Y and ignores the rotation and
        // scale flags. Spine's SkeletonUtilityBone also applies rotation and scale when following,
        // and writes the transform back to the bone in Override mode.
        if (bone == null || mode != Mode.Follow) return;
        if (position) transform.localPosition = new Vector3(bone.X, bone.Y, transform.localPosition.z);
    }
}
