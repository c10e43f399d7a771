/*
 * Covers AnimNodeCollection as a whole: BeginAnim attaching a collection to a character, the root
 * bone search, the shared EffectRoot object, and the name and hierarchy helpers together with
 * DestroyEffect. It also covers the NodeCollectionManager singleton. Collections come from the
 * EffectTest helpers; they are activated and begun on a character, then stepped with Frames while
 * the assertions read transforms, active flags and references.
 */
using System.Collections.Generic;
using NodeCollection;
using UnityEngine;
using Xunit;

/// <summary>
/// Records the object that arrives with the OnBeginAnim message, showing that BeginAnim passes the
/// character down to its nodes' children.
/// </summary>
public class BeginAnimReceiver : MonoBehaviour
{
    public GameObject received;
    void OnBeginAnim(GameObject arm) { received = arm; }
}

public class EffectCollectionTests : EffectTest
{
    [Fact]
    public void BeginAnimPlaysTheCollectionOnTheCharacter()
    {
        AnimNodeCollection collection = Collection(typeof(EffectAnimNode), typeof(EffectAnimNode));
        EffectAnimNode[] nodes = collection.GetComponentsInChildren<EffectAnimNode>(true);
        nodes[0].Type = EffectAnimNode.BindingType.BT_BoneSocket;
        nodes[0].TargetNodeName = "Hand";
        ParticleSystem sparks = Add<ParticleSystem>(Child(nodes[1].gameObject, "Sparks"));
        BeginAnimReceiver receiver = Add<BeginAnimReceiver>(Child(nodes[1].gameObject, "Receiver"));
        collection.gameObject.SetActive(true);
        // Particles emitted before BeginAnim are expected to be gone afterwards.
        sparks.Emit(5);

        Transform hand;
        GameObject character = Character(out hand);
        GameObject spawn = new GameObject("Spawn");
        // The spawn parent gives the character a world scale of 2 while its local scale stays 1.
        spawn.transform.localScale = new Vector3(2f, 2f, 2f);
        character.transform.parent = spawn.transform;
        // RootNodeName picks the named bone as the root, so RefRootBip01 becomes the hand.
        collection.RootNodeName = "Hand";
        collection.BeginAnim(character, new Dictionary<string, Transform> { { "Hand", hand } }, null);

        Assert.Same(AnimNodeCollection.EffectRoot.transform, collection.transform.parent);
        Assert.Same(character, collection.RefObjectNode);
        Assert.Same(hand, collection.RefRootBip01);
        // The collection takes the character's world scale, 2, as its local scale under
        // EffectRoot.
        AssertAt(2f, 2f, 2f, collection.transform.localScale);
        Assert.Equal(0, sparks.particleCount);
        Assert.False(sparks.gameObject.activeInHierarchy);
        Assert.Same(hand.gameObject, nodes[0].TargetNode);
        Assert.True(collection.IsBegin);
        Assert.Same(character, receiver.received);

        // The second node, left at its default binding, follows the character once a frame runs at
        // a positive time.
        nodes[1].CurrentPlayTime = 0.1f;
        character.transform.position = new Vector3(3f, 0f, 0f);
        Frames(1);
        AssertAt(3f, 0f, 0f, nodes[1].transform.position);
    }

    [Fact]
    public void TheRootBoneIsBip01ThenRoot()
    {
        AnimNodeCollection collection = Collection();
        collection.gameObject.SetActive(true);
        GameObject character = new GameObject("Hero");
        // With only a 'root' child present, BeginAnim falls back to it.
        GameObject root = Child(character, "root");
        collection.BeginAnim(character, null, null);
        Assert.Same(root.transform, collection.RefRootBip01);

        collection.RefRootBip01 = null;
        // Once the old reference is cleared, UpdateRootNode finds Bip01 nested under root, so
        // Bip01 wins over root and the search goes below the top level.
        GameObject bip = Child(root, "Bip01");
        collection.UpdateRootNode();
        Assert.Same(bip.transform, collection.RefRootBip01);

        GameObject other = new GameObject("Villain");
        GameObject otherBip = Child(other, "Bip01");
        // Beginning on another character replaces the root reference without it being cleared by
        // hand.
        collection.BeginAnim(other, null, null);
        Assert.Same(otherBip.transform, collection.RefRootBip01);
    }

    [Fact]
    public void EffectRootIsMadeOnceFoundAgainAndMadeAnew()
    {
        GameObject root = AnimNodeCollection.EffectRoot;
        Assert.Equal("EffectRoot", root.tag);
        Assert.Same(root, AnimNodeCollection.EffectRoot);

        // Destruction happens at the end of the frame, so a frame is stepped before looking again.
        Object.DestroyObject(root);
        Frames(1);
        // An existing object with the EffectRoot tag is adopted instead of a new one being made.
        GameObject tagged = new GameObject("Tagged");
        tagged.tag = "EffectRoot";
        Assert.Same(tagged, AnimNodeCollection.EffectRoot);

        Object.DestroyObject(tagged);
        Frames(1);
        // With no tagged object left, the property makes a fresh one.
        Assert.NotSame(tagged, AnimNodeCollection.EffectRoot);
        Assert.True(AnimNodeCollection.EffectRoot);
    }

    [Fact]
    public void HousekeepingFindsNamesAndDestroys()
    {
        AnimNodeCollection collection = Collection();
        collection.gameObject.SetActive(true);
        GameObject a = Child(collection.gameObject, "Fx");
        GameObject b = Child(collection.gameObject, "Fx_0");
        GameObject deep = Child(Child(b, "Inner"), "Deep");
        GameObject fresh = Child(collection.gameObject, "Fx");
        // Fx and Fx_0 are both taken, so the duplicate becomes Fx_1.
        collection.MakeUniqueName(fresh);
        Assert.Equal("Fx_1", fresh.name);
        // After the rename, a is the only Fx and keeps its name.
        collection.MakeUniqueName(a);
        Assert.Equal("Fx", a.name);

        // The answer is the index of the direct child containing the object: deep lies under Fx_0,
        // child 1. -1 means not contained.
        Assert.Equal(1, AnimNodeCollection.FindContainChildIndex(collection.gameObject, deep));
        Assert.Equal(-1, AnimNodeCollection.FindContainChildIndex(b, collection.gameObject));
        Assert.Same(deep.transform, AnimNodeCollection.FindChildRecursive(collection.transform, deep));
        Assert.Null(AnimNodeCollection.FindChildRecursive(b.transform, a));
        Assert.Same(deep, AnimNodeCollection.FindFirstByName(collection.gameObject, "Deep"));
        Assert.Null(AnimNodeCollection.FindFirstByName(collection.gameObject, "Nobody"));
        Assert.Equal("Fx/Fx_0/Inner/Deep", AnimNodeCollection.GetFullPath(deep));

        // A collection begun with a null character can still be destroyed.
        collection.BeginAnim(null, null, null);
        collection.DestroyEffect();
        // DestroyEffect detaches and deactivates at once. The object and its children disappear
        // only after the frame ends.
        Assert.Null(collection.transform.parent);
        Assert.False(collection.gameObject.activeInHierarchy);
        Assert.True(collection != null);
        Frames(1);
        Assert.True(collection == null);
        Assert.True(deep == null);
    }

    [Fact]
    public void TheManagerIsOneObjectReusedByNameThatSurvivesALevelLoad()
    {
        // An object already named NodeCollectionManager becomes the manager's host, and later
        // calls return the same instance.
        GameObject existing = new GameObject("NodeCollectionManager");
        NodeCollectionManager manager = NodeCollectionManager.instance;
        Assert.Same(existing, manager.gameObject);
        Assert.Same(manager, NodeCollectionManager.instance);

        // Across a new scene and a level load, the same manager instance is returned and is still
        // alive.
        Engine.NewScene();
        manager = NodeCollectionManager.instance;
        string scene = System.IO.Path.Combine(System.IO.Directory.CreateTempSubdirectory().FullName, "town.unity3d");
        UnityEditor.BuildPipeline.BuildStreamedSceneAssetBundle(new[] { "town" }, scene);
        AssetBundle.CreateFromFile(scene);
        Application.LoadLevel("town");
        Frames(1);
        Assert.Equal("town", Application.loadedLevelName);
        Assert.Same(manager, NodeCollectionManager.instance);
        Assert.True(manager);
    }
}
