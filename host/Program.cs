// The start: plays the Unity player's part (filled by the start issue).
static class Program {
	static void Main () {
	}
}
