using UnityEngine;

namespace VicBoss;

// Removes the Clone name that would normally be added when instatiating a prefab
public class RemoveClone : MonoBehaviour
{
    public void Awake()
    {
        // Expects the name to end in "(Clone)", as Instantiate adds; those characters are cut.
        name = name[..^"(Clone)".Length];
    }
}
