namespace System.Runtime.CompilerServices
{
  /// <summary>
  /// A New C# 13 Attribute to let the compiler use <see langword="params" /> in more closes;
  /// see https://learn.microsoft.com/dotnet/csharp/whats-new/csharp-13#params-collections.
  /// </summary>
  // NOTE: As with any attribute that's not explicitly removed from generated code, it's important to make this internal
  [AttributeUsage(AttributeTargets.Parameter, Inherited = true, AllowMultiple = false)]
  [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
  internal sealed class ParamCollectionAttribute : Attribute;
}
