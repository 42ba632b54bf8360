// Stand-in for the EasyRoads3D road-building package: the game imports its namespace but uses nothing from it.
namespace EasyRoads3D {
	// A namespace exists only with a type in it; this one is never used.
	internal static class Placeholder {}
}
