using UnityEngine;

namespace VicBoss;

// Removes the Clone name that would normally be added when instatiating a prefab
public class RemoveClone : MonoBehaviour
{
    public void Awake()
    {
        var name = base.name;
        // Expects the name to end in "(Clone)", as Instantiate adds; those 7 characters are cut.
        var length = name.Length - "(Clone)".Length;
        base.name = name[..length];
    }
}
