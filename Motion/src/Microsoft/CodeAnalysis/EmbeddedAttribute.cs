/*
 * Declares an internal sealed attribute with no members in the Microsoft.CodeAnalysis namespace.
 * It can be applied to assemblies, types, constructors, methods, properties, fields, events,
 * interfaces and delegates, and code coverage tools skip it.
 */
namespace Microsoft.CodeAnalysis;

[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage, global::System.AttributeUsage(global::System.AttributeTargets.Assembly | global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
internal sealed class EmbeddedAttribute : global::System.Attribute;
