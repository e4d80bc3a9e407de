/*
 * Gathers every DynamicBoneCollider on the transforms named in paths and appends them to the
 * collider list of each DynamicBone on this same object, so those bones also collide with
 * colliders elsewhere in the model.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace VicBoss;

// Adds dynamic bone colliders to dynamic bones
public class AddDynamicColliders : MonoBehaviour
{
    public List<string> paths = [];

    public void Awake()
    {
        var skinTransform = GetComponentInParent<ModelSkinController>().transform;
        var dynamicBoneColliders = new List<DynamicBoneCollider>();
        foreach (var path in paths)
        {
            // Paths resolve from the ModelSkinController's transform, and a path that finds
            // nothing is skipped.
            var transform = skinTransform.Find(path);
            if (transform)
            {
                dynamicBoneColliders.AddRange(transform.GetComponents<DynamicBoneCollider>());
            }
        }

        var dynamicBones = GetComponents<DynamicBone>();
        foreach (var dynamicBone in dynamicBones)
        {
            dynamicBone.m_Colliders.AddRange(dynamicBoneColliders);
        }
    }
}
