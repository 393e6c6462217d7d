using System;

namespace Ixvevo.PelnoRex.SmartletShared
{
    /// <summary>
    /// Marks the class of a plug-in library that the host creates as its IExternalLibrary. The
    /// host matches the attribute by its simple name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ExtensionsEntry : Attribute
    {
    }
}
