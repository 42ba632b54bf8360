// Stand-in for the PatixFlags package: the game imports its namespace but uses nothing from it.
namespace PatixFlags {
	// A namespace exists only with a type in it; this one is never used.
	internal static class Placeholder {}
}
