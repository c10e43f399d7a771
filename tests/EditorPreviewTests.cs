/*
 * Checks the editor preview: with animation mode on and play mode off, only the collection
 * selected in the editor samples its clip and places its nodes. A second collection begun on the
 * same character stays where it is. Once animation mode stops nothing moves, and in play mode
 * nodes follow the character again.
 */
using System.Collections.Generic;
using NodeCollection;
using UnityEditor;
using UnityEngine;
using Xunit;

public class EditorPreviewTests : EffectTest
{
    /// <summary>An under-feet node and a bone socket node on the hand, begun on the character.</summary>
    static AnimNodeCollection Begun(GameObject character, Transform hand)
    {
        AnimNodeCollection collection = Collection(typeof(EffectAnimNode), typeof(EffectAnimNode));
        EffectAnimNode socket = collection.GetComponentsInChildren<EffectAnimNode>(true)[1];
        socket.Type = EffectAnimNode.BindingType.BT_BoneSocket;
        socket.TargetNodeName = "Hand";
        collection.gameObject.SetActive(true);
        collection.BeginAnim(character, new Dictionary<string, Transform> { { "Hand", hand } }, null);
        return collection;
    }

    [Fact]
    public void InAnimationModeOnlyTheSelectedCollectionSamplesAndUpdates()
    {
        EditorLoader.Load();
        // Editor running but not playing is the state in which the preview path applies.
        Application.isEditor = true;
        Application.isPlaying = false;
        Transform hand;
        GameObject character = Character(out hand);
        character.transform.position = new Vector3(1f, 0f, 2f);
        hand.parent.localPosition = new Vector3(0f, 1f, 3f);
        AnimNodeCollection selected = Begun(character, hand), other = Begun(character, hand);
        selected.AnimClip = new AnimationClip();
        // The curve moves Bip01's local x from 2 at time 0 to 4 at time 1. The two-key curve is
        // symmetric, so its value at 0.5 is exactly 3.
        selected.AnimClip.SetCurve("Bip01", typeof(Transform), "localPosition.x", new AnimationCurve(new Keyframe(0f, 2f), new Keyframe(1f, 4f)));
        EffectAnimNode[] nodes = selected.GetComponentsInChildren<EffectAnimNode>(true);
        Selection.activeGameObject = selected.gameObject;
        AnimationMode.StartAnimationMode();

        Frames(1);
        // The under-feet node's local x follows the sampled curve: 2 at time 0, then 3 at time
        // 0.5.
        AssertAt(2f, 0f, 3f, nodes[0].transform.localPosition);
        AssertAt(5f, 2f, 3f, nodes[1].transform.localPosition);
        selected.CurrentPlayTime = 0.5f;
        Frames(1);
        AssertAt(3f, 0f, 3f, nodes[0].transform.localPosition);
        // The unselected collection's node never leaves the origin.
        AssertAt(0f, 0f, 0f, other.GetComponentsInChildren<EffectAnimNode>(true)[0].transform.localPosition);

        AnimationMode.StopAnimationMode();
        selected.CurrentPlayTime = 1f;
        Frames(1);
        // With animation mode stopped, time 1 samples nothing, so the node keeps x = 3.
        AssertAt(3f, 0f, 3f, nodes[0].transform.localPosition);

        Application.isPlaying = true;
        Frames(1);
        // In play mode, the other collection's under-feet node lands on the character's world
        // position (1, 0, 2).
        AssertAt(1f, 0f, 2f, other.GetComponentsInChildren<EffectAnimNode>(true)[0].transform.position);
    }
}
