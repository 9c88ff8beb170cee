/*
 * Marker attributes for a source generator: one placed on a partial class or struct requests an
 * interface covering its members, and the other excludes a single method or property from that
 * interface. Both are conditional on the "CodeGeneration" symbol, so the compiler keeps them in
 * metadata only when that symbol is defined.
 */
namespace Speckle.InterfaceGenerator;

/// <summary>
/// Causes a public partial class or struct to implement an interface with all the members defined in type.
/// Interface name will be the type name with the prefix I, additional modifiers can be set in the attribute for the visibility and the name which will override the default of I(TypeName)
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct, Inherited = false)]
[System.Diagnostics.Conditional("CodeGeneration")]
internal sealed class GenerateAutoInterfaceAttribute : System.Attribute
{
  public string? VisibilityModifier { get; init; }
  public string? Name { get; init; }
}

/// <summary>
/// Causes a member of the type to not be included in the output interface
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property, Inherited = false)]
[System.Diagnostics.Conditional("CodeGeneration")]
internal sealed class AutoInterfaceIgnoreAttribute : System.Attribute { }
