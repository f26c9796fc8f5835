// Stand-in for the PathCreation path tool: FXController imports the namespace and uses nothing in it.
namespace PathCreation {
	// C# needs a type for the namespace to exist.
	internal static class PathTool { }
}
