/*
 * LevelEditorManager is checked on a hand-made level root. Children named with a pp prefix must
 * become prefab clones under "<level>Generated" and vanish from the level, a child named
 * rockCollider must end up under "<level>Colliders" with a MeshCollider and the Climbable tag, and
 * a NoRender object's renderer must be disabled. Each test loads the prefabs first, builds the
 * hierarchy, adds the manager with levelFbx set and runs one frame.
 */
using UnityEngine;
using Xunit;

public class J23LevelEditorTests : GameTest
{
	/// <summary>
	/// Only the name and parent are set; the world transform is left at its default.
	/// </summary>
	static GameObject Child(string name, Transform parent)
	{
		GameObject g = new GameObject(name);
		g.transform.parent = parent;
		return g;
	}

	[Fact]
	public void LevelIsGeneratedFromItsPlaceholders()
	{
		// Both prefabs are loaded before the manager runs; ppZ_001 then yields a clone of z and
		// ppBubbles_002 a clone of bubbles.
		Resources.Load("Prefabs/Effects/Particles/z");
		Resources.Load("Prefabs/Effects/Particles/bubbles");
		GameObject level = new GameObject("island");
		GameObject pp = Child("ppZ_001", level.transform);
		pp.transform.position = new Vector3(1, 2, 3);
		// The expected clone keeps the same position and has its rotation turned a further 90
		// about x, so (0, 30, 0) becomes (90, 30, 0). Its scale has y and z swapped, so (1, 2, 3)
		// becomes (1, 3, 2).
		pp.transform.rotation = Quaternion.Euler(0, 30, 0);
		pp.transform.localScale = new Vector3(1, 2, 3);
		// The nested placeholder becomes a child clone at the same world position. Clone names end
		// in a running number, 0 and then 1.
		Child("ppBubbles_002", pp.transform).transform.position = new Vector3(4, 0, 0);
		// A placeholder with no matching prefab is still removed from the level.
		Child("ppNothing_003", level.transform);
		Child("rockCollider", level.transform);
		Child("wallNoRender", level.transform).AddComponent<MeshRenderer>();
		// The level is complete before the manager is created, and levelFbx is set before the
		// manager's first frame.
		new GameObject("levelEditor").AddComponent<LevelEditorManager>().levelFbx = level.transform;
		Frames(1);

		Transform z = GameObject.Find("islandGenerated").transform.Find("z(Clone)0");
		Assert.True(new Vector3(1, 2, 3) == z.position);
		Assert.True(Quaternion.Euler(90, 30, 0) == z.rotation);
		Assert.True(new Vector3(1, 3, 2) == z.localScale);
		Assert.NotNull(z.GetComponent<ParticleSystem>());
		Assert.True(new Vector3(4, 0, 0) == z.Find("bubbles(Clone)1").position);
		Transform rock = GameObject.Find("islandColliders").transform.Find("rockCollider");
		Assert.NotNull(rock.GetComponent<MeshCollider>());
		Assert.Equal("Climbable", rock.tag);
		Assert.False(GameObject.Find("island/wallNoRender").renderer.enabled);
		Assert.Null(GameObject.Find("island/ppZ_001"));
		Assert.Null(GameObject.Find("island/ppNothing_003"));
	}

	[Fact]
	public void PlaceholderFallsBackOnTheRootPrefabAndKeepsATurnedPrefabsTurn()
	{
		// The loaded prefab is renamed treeroot and turned -90 about x. The clone of ppTree_1 must
		// then take the placeholder's rotation unchanged, unlike the extra 90 about x in the first
		// test.
		GameObject tree = (GameObject)Resources.Load("Prefabs/Effects/Particles/z");
		tree.name = "treeroot";
		tree.transform.rotation = Quaternion.Euler(-90, 0, 0);
		GameObject level = new GameObject("island");
		Child("ppTree_1", level.transform).transform.rotation = Quaternion.Euler(10, 30, 0);
		new GameObject("levelEditor").AddComponent<LevelEditorManager>().levelFbx = level.transform;
		Frames(1);

		Transform t = GameObject.Find("islandGenerated").transform.Find("treeroot(Clone)0");
		Assert.True(Quaternion.Euler(10, 30, 0) == t.rotation);
	}

	[Fact]
	public void LevelIsGeneratedWhenLoadedObjectsShareAName()
	{
		Resources.Load("Prefabs/Effects/Particles/z");
		((GameObject)Resources.Load("Prefabs/Effects/Particles/bubbles")).name = "z";
		GameObject level = new GameObject("island");
		Child("ppZ_001", level.transform);
		new GameObject("levelEditor").AddComponent<LevelEditorManager>().levelFbx = level.transform;
		Frames(1);

		Assert.NotNull(GameObject.Find("islandGenerated").transform.Find("z(Clone)0"));
		Assert.Null(GameObject.Find("island/ppZ_001"));
	}
}
