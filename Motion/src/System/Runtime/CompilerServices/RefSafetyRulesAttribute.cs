/*
 * Declares an internal sealed attribute that takes one integer and exposes it as the public
 * readonly Version field. It applies at most once per target, is not inherited, and is excluded
 * from code coverage.
 */
namespace System.Runtime.CompilerServices;

[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage, global::System.AttributeUsage(global::System.AttributeTargets.Assembly | global::System.AttributeTargets.Module | global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate, AllowMultiple=false, Inherited=false)]
internal sealed class RefSafetyRulesAttribute(int a) : global::System.Attribute
{
    /// <summary>
    /// Set from the primary constructor parameter a.
    /// </summary>
    public readonly int Version = a;
}
