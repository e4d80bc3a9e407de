// Stand-in for the game's DynamicBone asset (global namespace): bones that bend, and the colliders they avoid.
using System.Collections.Generic;
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
    public List<DynamicBoneCollider> m_Colliders = [];
}

public class DynamicBoneCollider : MonoBehaviour { }
