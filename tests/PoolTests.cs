/*
 * Checks that ObjectPooler fills itself with copies of an inactive prefab and becomes ready one
 * frame after it is switched on.
 */
using Example;
using UnityEngine;
using Xunit;

public class PoolTests
{
	[Fact]
	public void PooledKnightsPointAtTheirOwnChildrenAndThePoolSwitchesOffAFrameLater()
	{
		TestWorld.Fresh();
		GameObject assets = Build.Obj("assets", null);
		assets.SetActive(false);
		GameObject prefab = Build.Obj("Knight", assets.transform);
		GameObject bar = Build.Obj("green bar", prefab.transform);
		Knight knight = prefab.AddComponent<Knight>();
		knight.greenBar = bar;
		knight.anim = prefab.AddComponent<Animator>();

		GameObject poolerObject = Build.Obj("KnightPooler", null);
		// Kept inactive until its fields are set, so activating it afterwards starts setup with
		// the prefab and amount in place.
		poolerObject.SetActive(false);
		ObjectPooler pooler = poolerObject.AddComponent<ObjectPooler>();
		pooler.pooledObject = prefab;
		pooler.pooledAmount = 3;
		pooler.isKnightPooler = true;
		poolerObject.SetActive(true);

		// Switching the pooler on pauses the game; one frame later it is ready and the pause is
		// lifted.
		Assert.True(Settings.gamePaused);
		Assert.False(pooler.ready);
		Host.Frame();
		Assert.True(pooler.ready);
		Assert.False(Settings.gamePaused);
		GameObject first = pooler.GetPooledObject();
		Knight copy = first.GetComponent<Knight>();
		Assert.NotSame(knight, copy);
		Assert.False(first.activeSelf);
		// The copy's greenBar and anim point at the copy's own child and Animator, not the
		// prefab's, and it keeps the name Knight.
		Assert.Same(first.transform, copy.greenBar.transform.parent);
		Assert.Same(first.GetComponent<Animator>(), copy.anim);
		Assert.Equal("Knight", first.name);

		// A reused object keeps the pool's applied scale.
		pooler.SetScale(2);
		pooler.ApplySettings();
		Assert.Equal(2f, pooler.GetPooledObject().transform.localScale.x);
	}
}
