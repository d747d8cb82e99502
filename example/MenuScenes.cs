// The start (the host's part, not the game): builds the menu scenes' objects.
using UnityEngine;

namespace Example
{
	public static class MenuScenes
	{
		public static void MainMenu() => Prefabs.Place(Prefabs.NeedsToBeInEveryScene);
		public static void CustomLevel() => Prefabs.Place(Prefabs.NeedsToBeInEveryScene);
		public static void LevelMenu() => Prefabs.Place(Prefabs.NeedsToBeInEveryScene);
		public static void Tutorial() => Prefabs.Place(Prefabs.NeedsToBeInEveryScene);
	}
}
