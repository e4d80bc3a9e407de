/*
 * On awake, inserts the transforms in newBones into the bones array of each listed
 * SkinnedMeshRenderer, just after the bone found at afterPath. On destroy, removes them again from
 * each renderer it changed. Paths resolve from the nearest ModelSkinController's transform. The
 * first entry of newBones must be this object's own transform, because removal finds the block by
 * that transform.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace VicBoss;

// Inserts new bones into the parent's skinned mesh renderers after a given bone and removes them again when destroyed
public class InsertBones : MonoBehaviour
{
    private readonly List<SkinnedMeshRenderer> modifiedRenderers = [];

    public List<string> rendererPaths = [];
    public List<Transform> newBones = [];
    public string? afterPath;

    public void Awake()
    {
        var skinTransform = GetComponentInParent<ModelSkinController>().transform;
        var afterBone = skinTransform.Find(afterPath);
        foreach (var path in rendererPaths)
        {
            var alteredMeshRenderer = skinTransform.Find(path)?.GetComponent<SkinnedMeshRenderer>();
            if (alteredMeshRenderer)
            {
                var bones = alteredMeshRenderer.bones;
                // Example: afterBone at index 3 of 10 bones with 6 new bones gives insertionPoint
                // 4. The array grows to 16, old entries 4..9 move to 10..15, and the new bones
                // fill 4..9. IndexOf gives -1 for a renderer lacking afterBone, which becomes 0,
                // so that renderer is skipped.
                var insertionPoint = Array.IndexOf(bones, afterBone) + 1;
                if (insertionPoint != 0)
                {
                    Array.Resize(ref bones, bones.Length + newBones.Count);
                    // move everything else down
                    Array.Copy(bones, insertionPoint, bones, insertionPoint + newBones.Count, bones.Length - newBones.Count - insertionPoint);
                    // copy the missing gameobjects into the gap
                    newBones.CopyTo(bones, insertionPoint);
                    alteredMeshRenderer.bones = bones;
                    modifiedRenderers.Add(alteredMeshRenderer);
                }
            }
        }
    }

    public void OnDestroy()
    {
        foreach (var renderer in modifiedRenderers)
        {
            if (renderer)
            {
                var bonesArray = renderer.bones;
                var insertionPoint = Array.IndexOf(bonesArray, transform);

                // move everything up
                Array.Copy(bonesArray, insertionPoint + newBones.Count, bonesArray, insertionPoint,
                    bonesArray.Length - insertionPoint - newBones.Count);
                Array.Resize(ref bonesArray, bonesArray.Length - newBones.Count);
                renderer.bones = bonesArray;
            }
        }
        modifiedRenderers.Clear();
    }
}
