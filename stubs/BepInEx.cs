// Stand-in for BepInEx, the host that loads plug-ins: the plug-in attribute and base class, with the logger that it
// names after the plug-in.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string guid, string name, string version) => Name = name;

    public string Name { get; }
}

public class BaseUnityPlugin : MonoBehaviour
{
    private ManualLogSource logger;

    protected ManualLogSource Logger => logger ??= new(GetType().GetCustomAttribute<BepInPlugin>().Name);
}
