/*
 * Tests how single effect nodes behave: where each binding type places its node and when, which
 * effect levels each global quality allows, how GenericAnimNode drives a child Animator from its
 * play time, and how CameraAnimNode swaps with the main camera. Placed builds a one-node
 * collection and begins it on the helper's character, with the hand as bone and an optional aim.
 * It then sets the node's play time and steps one frame, so each placement assertion reads the
 * result of a single update. Expected positions follow from where Character puts the character and
 * its hand.
 */
using System.Collections.Generic;
using System.Linq;
using NodeCollection;
using UnityEngine;
using Xunit;
using Quality = NodeCollection.NodeCollectionManager.EffectQuality;

public class EffectNodeTests : EffectTest
{
    /// <summary>A clip that moves its object's x from 0 by 2 a second.</summary>
    static AnimationClip Clip(float length)
    {
        AnimationClip clip = new AnimationClip();
        // Both keys get zero tangents, so values in between are eased, but by symmetry the
        // midpoint is exact: with length 2 the value at time 1 is 2.
        clip.SetCurve("", typeof(Transform), "localPosition.x", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(length, 2f * length)));
        return clip;
    }

    /// <summary>An effect begun on the character (see Character), then one frame at the time given.</summary>
    static EffectAnimNode Placed(EffectAnimNode.BindingType type, bool direct, float time, out GameObject character, Transform aim = null)
    {
        AnimNodeCollection collection = Collection(typeof(EffectAnimNode));
        EffectAnimNode node = Node<EffectAnimNode>(collection);
        node.Type = type;
        node.DirectBinding = direct;
        node.TargetNodeName = "Hand";
        collection.gameObject.SetActive(true);
        Transform hand;
        character = Character(out hand);
        collection.BeginAnim(character, new Dictionary<string, Transform> { { "Hand", hand } }, aim);
        // The time is set before the frame so that this single update already runs at that time,
        // which several bindings wait for.
        node.CurrentPlayTime = time;
        Frames(1);
        return node;
    }

    [Fact]
    public void UnderFeetFollowsTheCharacterEveryFrame()
    {
        GameObject character;
        EffectAnimNode node = Placed(EffectAnimNode.BindingType.BT_UnderFeet, false, 0.1f, out character);
        // Without direct binding, an under-feet node sits on the character and is moved again
        // every frame.
        AssertAt(10f, 0f, 0f, node.transform.position);
        character.transform.position = new Vector3(20f, 0f, 5f);
        Frames(1);
        AssertAt(20f, 0f, 5f, node.transform.position);

        // With direct binding, the same setup ends at (1, 0, 0) instead.
        AssertAt(1f, 0f, 0f, Placed(EffectAnimNode.BindingType.BT_UnderFeet, true, 0.1f, out character).transform.position);
    }

    [Fact]
    public void GroundIsPlacedOnceOnTheFirstPositiveFrame()
    {
        GameObject character;
        // At time 0 a ground effect is not yet placed.
        EffectAnimNode node = Placed(EffectAnimNode.BindingType.BT_Ground, false, 0f, out character);
        AssertAt(0f, 0f, 0f, node.transform.position);
        node.CurrentPlayTime = 0.1f;
        Frames(1);
        AssertAt(10f, 0f, 0f, node.transform.position);
        character.transform.position = new Vector3(20f, 0f, 0f);
        node.CurrentPlayTime = 0.2f;
        Frames(1);
        // Later frames leave it where the first positive frame put it, even though the character
        // moved.
        AssertAt(10f, 0f, 0f, node.transform.position);
    }

    [Fact]
    public void BoneSocketFollowsTheBone()
    {
        GameObject character;
        EffectAnimNode node = Placed(EffectAnimNode.BindingType.BT_BoneSocket, false, 0.1f, out character);
        AssertAt(13f, 2f, 0f, node.transform.position);
        AnimNodeCollection.FindFirstByName(character, "Hand").transform.position = new Vector3(5f, 3f, 0f);
        Frames(1);
        AssertAt(14f, 3f, 0f, node.transform.position);
        // Scaling the character scales the bound node, while the collection's own scale stays 1.
        character.transform.localScale = new Vector3(2f, 2f, 2f);
        Frames(1);
        AssertAt(2f, 2f, 2f, node.transform.localScale);
        AssertAt(1f, 1f, 1f, node.Collection.transform.localScale);

        AssertAt(4f, 2f, 0f, Placed(EffectAnimNode.BindingType.BT_BoneSocket, true, 0.1f, out character).transform.position);
    }

    [Fact]
    public void TransformGoesOnceToTheAimOrTheCharacter()
    {
        GameObject character;
        Transform aim = new GameObject("Aim").transform;
        aim.position = new Vector3(7f, 0f, 7f);
        EffectAnimNode node = Placed(EffectAnimNode.BindingType.BT_Transfrom, false, 0.1f, out character, aim);
        // With an aim, the node goes to the aim once; moving the aim later changes nothing.
        AssertAt(7f, 0f, 7f, node.transform.position);
        aim.position = new Vector3(8f, 0f, 8f);
        node.CurrentPlayTime = 0.2f;
        Frames(1);
        AssertAt(7f, 0f, 7f, node.transform.position);

        // Without an aim it falls back to the character's position and logs the missing aim.
        AssertAt(10f, 0f, 0f, Placed(EffectAnimNode.BindingType.BT_Transfrom, false, 0.1f, out character).transform.position);
        Assert.Contains("failed to find CurAimTran!!!", log.ToString());
    }

    [Fact]
    public void TheEditorsPlayModePlacesByItsOwnThreshold()
    {
        Application.isEditor = true;
        GameObject character;
        EffectAnimNode node = Placed(EffectAnimNode.BindingType.BT_Transfrom, false, 0.005f, out character);
        AssertAt(10f, 0f, 0f, node.transform.position);
        character.transform.position = new Vector3(20f, 0f, 0f);
        // Unlike the 0.1 then 0.2 steps in the test above, a second small step in the editor still
        // re-places the node at the character's new position.
        node.CurrentPlayTime = 0.008f;
        Frames(1);
        AssertAt(20f, 0f, 0f, node.transform.position);
    }

    [Fact]
    public void CheckActiveFollowsQualityAndMainObject()
    {
        AnimNodeCollection collection = Collection(typeof(EffectAnimNode));
        collection.gameObject.SetActive(true);
        EffectAnimNode node = Node<EffectAnimNode>(collection);
        // Enum.GetValues lists the levels in value order, which fixes the digit order of the
        // expected strings.
        EffectAnimNode.EffectLevel[] levels = (EffectAnimNode.EffectLevel[])System.Enum.GetValues(typeof(EffectAnimNode.EffectLevel));
        // Necessary, Optional, Persist, Necessary_Low: main object, other object, preload.
        var expected = new Dictionary<Quality, string[]>
        {
            { Quality.EQ_High, new[] { "1111", "1011", "1111" } },
            { Quality.EQ_Medium, new[] { "1011", "0011", "1011" } },
            { Quality.EQ_Low, new[] { "0010", "0010", "0010" } },
        };
        // Each row sets the global quality, then reads CheckActive for the main object and for
        // another object, then PreLoadCheckActive. For example, medium with another object gives
        // 0011: Necessary and Optional off, Persist and Necessary_Low on. Preload always matches
        // the main-object column.
        foreach (KeyValuePair<Quality, string[]> row in expected)
        {
            NodeCollectionManager.instance.GlobalEffectQuality = row.Key;
            collection.bMainObj = true;
            Assert.Equal(row.Value[0], string.Concat(levels.Select(l => node.CheckActive(l) ? "1" : "0")));
            collection.bMainObj = false;
            Assert.Equal(row.Value[1], string.Concat(levels.Select(l => node.CheckActive(l) ? "1" : "0")));
            Assert.Equal(row.Value[2], string.Concat(levels.Select(l => node.PreLoadCheckActive(l) ? "1" : "0")));
        }
    }

    [Fact]
    public void RejectedEffectsSwitchOffAtBeginAndInUpdate()
    {
        GameObject character;
        // At low quality the node's level is rejected, so BeginAnim switches it off.
        NodeCollectionManager.instance.GlobalEffectQuality = Quality.EQ_Low;
        Assert.False(Placed(EffectAnimNode.BindingType.BT_UnderFeet, false, 0.1f, out character).gameObject.activeInHierarchy);

        NodeCollectionManager.instance.GlobalEffectQuality = Quality.EQ_High;
        EffectAnimNode node = Placed(EffectAnimNode.BindingType.BT_UnderFeet, false, 0.1f, out character);
        Assert.True(node.gameObject.activeInHierarchy);
        NodeCollectionManager.instance.GlobalEffectQuality = Quality.EQ_Medium;
        // At medium quality Optional is off for main and other objects alike, so the next update
        // switches the node off.
        node.Level = EffectAnimNode.EffectLevel.EL_Optional;
        Frames(1);
        Assert.False(node.gameObject.activeInHierarchy);
    }

    [Fact]
    public void GenericAnimNodeStartsItsAnimatorAndStopsWhenTimeStalls()
    {
        AnimNodeCollection collection = Collection(typeof(GenericAnimNode));
        GenericAnimNode node = Node<GenericAnimNode>(collection);
        node.animSpeed = 1.5f;
        node.AnimClip = Clip(2f);
        Animator animator = Add<Animator>(Child(node.gameObject, "Model"));
        animator.enabled = false;
        // This offset is overwritten when the clip is sampled.
        node.transform.localPosition = new Vector3(5f, 0f, 0f);
        collection.gameObject.SetActive(true);
        Frames(2);
        // At time 0 the animator stays disabled, and sampling at the clip's start gives x = 0.
        Assert.False(animator.enabled);
        AssertAt(0f, 0f, 0f, node.transform.localPosition);

        node.CurrentPlayTime = 0.5f;
        Frames(1);
        Assert.True(animator.enabled);
        // The animator's speed is animSpeed, and SetAnimatorSpeed multiplies it: 1.5 × 2 = 3.
        Assert.Equal(1.5f, animator.speed);
        node.SetAnimatorSpeed(2f);
        Assert.Equal(3f, animator.speed);
        node.CurrentPlayTime = 1f;
        Frames(1);
        Assert.True(animator.enabled);
        // A frame with no change in play time disables the animator again. Time 1 is the midpoint
        // of the 2-second clip, so x = 2.
        Frames(1);
        Assert.False(animator.enabled);
        AssertAt(2f, 0f, 0f, node.transform.localPosition);

        node.gameObject.SetActive(false);
        // Reactivation resets the play time to 0, and a positive time starts the animator again.
        node.gameObject.SetActive(true);
        Assert.Equal(0f, node.CurrentPlayTime);
        node.CurrentPlayTime = 0.5f;
        Frames(1);
        Assert.True(animator.enabled);
    }

    [Fact]
    public void PlayingTimesAndSpeedsPassDownTheCollection()
    {
        AnimNodeCollection collection = Collection(typeof(GenericAnimNode), typeof(GenericAnimNode));
        GenericAnimNode[] nodes = collection.GetComponentsInChildren<GenericAnimNode>(true);
        nodes[0].AnimClip = Clip(2f);
        collection.AnimClip = Clip(1f);
        // A node's playing time is its clip length, or 0 without a clip. The collection's maximum
        // takes the larger of its own clip (1) and its nodes' (2).
        Assert.Equal(2f, nodes[0].GetPlayingTime());
        Assert.Equal(0f, nodes[1].GetPlayingTime());
        Assert.Equal(2f, collection.GetMaxPlayingTime());

        Animator own = Add<Animator>(collection.gameObject);
        Animator animator = Add<Animator>(Child(nodes[0].gameObject, "Model"));
        animator.enabled = false;
        collection.gameObject.SetActive(true);
        nodes[0].CurrentPlayTime = 0.1f;
        Frames(1);
        // The factor reaches both the collection's own animator and the node's child animator.
        collection.SetAnimatorSpeed(2f);
        Assert.Equal(2f, own.speed);
        Assert.Equal(2f, animator.speed);
        animator.speed = 5f;
        // Calling again with the same factor leaves a hand-set speed of 5 untouched.
        collection.SetAnimatorSpeed(2f);
        Assert.Equal(5f, animator.speed);
    }

    [Fact]
    public void TheEffectCameraFollowsSwitchesAndSmoothsTheMainCamera()
    {
        GameObject main = new GameObject("Main Camera");
        main.tag = "MainCamera";
        Camera mainCamera = Add<Camera>(main);
        AnimNodeCollection collection = Collection(typeof(CameraAnimNode));
        CameraAnimNode node = Node<CameraAnimNode>(collection);
        Camera effectCamera = Add<Camera>(Child(node.gameObject, "EffectCamera"));
        collection.gameObject.SetActive(true);
        Transform hand;
        GameObject character = Character(out hand);
        collection.BeginAnim(character, null, null);
        Frames(1);
        // After the first frame the effect camera is at (10, 0, 0), and the main camera is still
        // the enabled one.
        AssertAt(10f, 0f, 0f, effectCamera.transform.position);
        Assert.True(mainCamera.enabled && !effectCamera.enabled);
        // Setting Triggered swaps the enabled camera on the next update, while a TriggerEffect
        // message with false swaps back immediately.
        node.Triggered = true;
        Frames(1);
        Assert.True(!mainCamera.enabled && effectCamera.enabled);
        node.gameObject.SendMessage("TriggerEffect", false);
        Assert.True(mainCamera.enabled && !effectCamera.enabled);

        // After OnPreUpdate, the main camera creeps toward x = 10, rising every frame and never
        // overshooting.
        node.OnPreUpdate();
        float last = 0f;
        for (int i = 0; i < 220; ++i)
        {
            Frames(1);
            float x = main.transform.position.x;
            Assert.True(x > last && x <= 10f);
            last = x;
        }
        Frames(15);
        last = main.transform.position.x;
        // After 235 frames it is within 1 of the target.
        Assert.True(last > 9f && last <= 10f);
        // Once settled, moving the character no longer moves the main camera.
        character.transform.position = new Vector3(50f, 0f, 0f);
        Frames(5);
        Assert.Equal(last, main.transform.position.x);
    }
}
