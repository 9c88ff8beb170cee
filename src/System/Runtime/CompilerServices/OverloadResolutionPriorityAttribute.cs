namespace System.Runtime.CompilerServices
{
  /// <summary>
  /// Indicates the priority of an overload on implicit conversion.
  /// </summary>
  // NOTE: As with any attribute that's not explicitly removed from generated code, it's important to make this internal
  [AttributeUsage(
    AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property,
    AllowMultiple = false,
    Inherited = false
  )]
  [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
  internal sealed class OverloadResolutionPriorityAttribute(int priority) : Attribute
  {
    /// <summary>
    /// Gets the priority of a member.
    /// </summary>
    // NOTE: As with any attribute that's not explicitly removed from generated code, it's important to make this internal
    public int Priority { get; } = priority;
  }
}
