using System;

namespace BetterCamera.Core
{
    /// <summary>
    /// Names the feature a patch class belongs to. SafePatcher binds one enable setting per name
    /// and leaves the class unpatched while that setting is off.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class FeatureAttribute : Attribute
    {
        public FeatureAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
