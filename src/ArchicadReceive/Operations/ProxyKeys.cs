/*
 * Constant key names for proxy and definition collections such as colors, materials, instance
 * definitions, groups and sections; referencing these instead of literals keeps the keys matching.
 */
namespace Speckle.Desktop.Services.ArchicadReceive.Operations;

public static class ProxyKeys
{
  public const string COLOR = "colorProxies";
  public const string RENDER_MATERIAL = "renderMaterialProxies";
  public const string INSTANCE_DEFINITION = "instanceDefinitionProxies";
  public const string GROUP = "groupProxies";
  public const string PARAMETER_DEFINITIONS = "parameterDefinitions";
  public const string PROPERTYSET_DEFINITIONS = "propertySetDefinitions";
  public const string MATERIAL = "materialProxies";
  public const string SECTION = "sectionProxies";
}
