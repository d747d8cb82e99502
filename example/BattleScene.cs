// The start (the host's part, not the game): the battle prefabs and the BaseScene.
using UnityEngine;

namespace Example
{
	public static partial class Prefabs
	{
		static partial void BuildBattle() { }
	}

	public static class BattleScene
	{
		public static void Build() => Prefabs.Place(Prefabs.NeedsToBeInEveryScene);
	}
}
