/*
 * Declares an empty MonoBehaviour plus two serializable enums naming terrain feature kinds and
 * easing directions, with explicit values.
 */
using System;

[Serializable]
public class TerrainToolkitEnums : UnityEngine.MonoBehaviour
{
    public TerrainToolkitEnums() {}
    public virtual void Main() {}
}

[Serializable]
public enum FeatureType
{
    Mountains = 0,
    Hills = 1,
    Plateaus = 2
}

[Serializable]
public enum EaseType
{
    None = 0,
    In = 1,
    Out = 2,
    InOut = 3
}
