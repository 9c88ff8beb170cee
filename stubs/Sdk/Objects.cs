// Stand-in for the SDK's object model (Speckle.Objects).
namespace Speckle.Objects.Geometry;

public class Point { }
