// Stand-in for Advanced Inspector: its inspector attributes (no effect outside the editor) and its range values.
using System;

namespace AdvancedInspector
{
    public class InspectAttribute : Attribute { public InspectAttribute(string condition = null) { } }
    public class RangeValueAttribute : Attribute { public RangeValueAttribute(float min, float max) { } }

    [Serializable] public struct RangeInt { public int min, max; }
    [Serializable] public struct RangeFloat { public float min, max; }
}
