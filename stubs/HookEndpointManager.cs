// Stand-in for MonoMod's HookGen endpoint manager (MonoMod.RuntimeDetour.HookGen): Add detours a method through
// Lib.Harmony, so that each call of it runs hook(orig, self), where orig runs the method's own body.
using System;
using System.Collections.Generic;
using System.Reflection;
#if NET
using HarmonyLib;
#endif

namespace MonoMod.RuntimeDetour.HookGen;

public static class HookEndpointManager
{
#if NET
    private static readonly Harmony harmony = new("MonoMod.RuntimeDetour.HookGen");
    private static readonly Dictionary<MethodBase, Delegate> hooks = [];

    // Set while a hook runs, so that its call of orig goes through to the method's own body
    [ThreadStatic] private static bool callingOrig;

    public static void Add(MethodBase method, Delegate hook)
    {
        // The method is patched once; a later hook for it takes the place of the one before
        if (!hooks.ContainsKey(method))
        {
            harmony.Patch(method, prefix: new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static)));
        }
        hooks[method] = hook;
    }

    private static bool Prefix(MethodBase __originalMethod, object __instance)
    {
        if (callingOrig)
        {
            callingOrig = false;
            return true;
        }
        var hook = hooks[__originalMethod];
        var origType = hook.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType;
        var orig = Delegate.CreateDelegate(origType, (MethodInfo)__originalMethod);
        callingOrig = true;
        try
        {
            hook.DynamicInvoke(orig, __instance);
        }
        finally
        {
            callingOrig = false;
        }
        return false;
    }
#else
    // Only compiled against: the example and the tests run the net10.0 build above
    public static void Add(MethodBase method, Delegate hook) => throw new PlatformNotSupportedException();
#endif
}
