// Stand-in for Unity's rendering enum (UnityEngine.Rendering) that a skin's renderer infos name.
namespace UnityEngine.Rendering;

public enum ShadowCastingMode { Off, On }
