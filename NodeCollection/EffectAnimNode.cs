/*
 * Places an effect object every update according to a binding mode, and switches it off when the
 * global quality setting rules out its effect level. OnBegin first checks the level, then resolves
 * the bone target or aim transform that playback will follow. OnUpdate repeats the level check,
 * calls the base update, and runs the editor or game placement path. It then stores the play time.
 * That stored value, OldCurrentPlayTime, lets the Ground and Transfrom modes snap only once, on
 * the first frame when play time rises above zero.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace NodeCollection
{
    public class EffectAnimNode : GenericAnimNode
    {
        /// <summary>
        /// Picks which placement branch runs in OnEditorMode and OnGameMode. The Description
        /// attributes hold display labels only.
        /// </summary>
        public enum BindingType
        {
            [Description("地面")]
            BT_Ground,
            [Description("脚底")]
            BT_UnderFeet,
            [Description("骨骼点")]
            BT_BoneSocket,
            [Description("位移")]
            BT_Transfrom
        }

        /// <summary>
        /// Priority tier that CheckActive and PreLoadCheckActive compare with the global quality
        /// setting. EL_Persist passes at every quality.
        /// </summary>
        public enum EffectLevel
        {
            [Description("必要")]
            EL_Necessary = 0,
            [Description("可选")]
            EL_Optional,
            [Description("保留")]
            EL_Persist,
            [Description("必要低配")]
            EL_Necessary_Low,
        }

        public BindingType Type = BindingType.BT_UnderFeet;
        /// <summary>
        /// In the Ground and UnderFeet modes, true follows RefRootBip01 with the local height
        /// forced to zero. In BoneSocket mode, true copies the bone's world position directly.
        /// False copies the reference object's transform, or in BoneSocket mode uses the offset
        /// formula.
        /// </summary>
        public bool DirectBinding = false;
        /// <summary>
        /// Lookup key for both UpdateTargetNode and the transMap passed to OnBegin.
        /// </summary>
        [HideInInspector]
        public string TargetNodeName;

        public GameObject TargetNode = null;
        /// <summary>
        /// Aim transform captured in OnBegin for Transfrom mode. It is read only at the first-frame
        /// snap.
        /// </summary>
        Transform CurAimTran = null;

        /// <summary>
        /// Searches RefObjectNode by name. An empty name or a missing RefObjectNode leaves
        /// TargetNode as it was.
        /// </summary>
        public void UpdateTargetNode()
        {
            if (TargetNodeName != "" && Collection.RefObjectNode != null)
            {
                TargetNode = AnimNodeCollection.FindFirstByName(Collection.RefObjectNode, TargetNodeName);
            }
        }

        void Awake()
        {
            UpdateTargetNode();

        }

        //设置不同的特效优先级
        public EffectLevel Level = EffectLevel.EL_Necessary;
        /// <summary>
        /// Example: at medium quality, a non-main collection with EL_Necessary returns false, but
        /// EL_Necessary_Low returns true. At high quality the same non-main collection rejects
        /// EL_Optional.
        /// </summary>
        public bool CheckActive(EffectLevel l)
        {
            if (l == EffectLevel.EL_Persist)
            {
                return true;
            }
            // High quality admits every level for a main collection. Otherwise it admits only the
            // two necessary levels.
            if (NodeCollectionManager.instance.GlobalEffectQuality == NodeCollectionManager.EffectQuality.EQ_High)
            {
                if (Collection != null)
                {
                    if (Collection.bMainObj)
                    {
                        return true;

                    }
                    else
                    {
                        if (l == EffectLevel.EL_Necessary_Low || l == EffectLevel.EL_Necessary)
				        {
					        return true;

				        }
                    }
                }
                else
                {
                    // With no collection, high quality still shows the effect after logging.
                    Debug.LogError("Collection == null" + gameObject.ToString());
                    return true;
                }
            }
            else if (NodeCollectionManager.instance.GlobalEffectQuality == NodeCollectionManager.EffectQuality.EQ_Medium)
            {
                // Medium quality admits both necessary levels for a main collection, but only
                // EL_Necessary_Low otherwise.
                if (Collection != null)
                {
                    if (Collection.bMainObj)
                    {
                        if (l == EffectLevel.EL_Necessary_Low || l == EffectLevel.EL_Necessary)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (l == EffectLevel.EL_Necessary_Low)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // With no collection, medium quality treats the effect as a main object's.
                    Debug.LogError("Collection == null" + gameObject.ToString());
                    if (l == EffectLevel.EL_Necessary_Low || l == EffectLevel.EL_Necessary)
                    {
                        return true;
                                    
                    }
                }
            }
            // Reached at low quality for every level except EL_Persist, and for any level a branch
            // above did not admit.
            return false;
        }

        /// <summary>
        /// Unlike CheckActive, this ignores Collection and bMainObj. High admits every level,
        /// medium admits both necessary levels, and low admits only EL_Persist.
        /// </summary>
        public bool PreLoadCheckActive(EffectLevel l)
        {
            if (l == EffectLevel.EL_Persist)
            {
                return true;
            }
            if (NodeCollectionManager.instance.GlobalEffectQuality == NodeCollectionManager.EffectQuality.EQ_High)
            {
                return true;
            }
            else if (NodeCollectionManager.instance.GlobalEffectQuality == NodeCollectionManager.EffectQuality.EQ_Medium)
            {
                if (l == EffectLevel.EL_Necessary_Low || l == EffectLevel.EL_Necessary)
                {
                    return true;

                }
            }
            return false;
        }

        public override void OnBegin(Dictionary<string, Transform> transMap, Transform curAimTran)
        {
            // A rejected effect is deactivated, and binding setup is skipped.
            if (CheckActive(Level) == false)
            {
                if (gameObject.activeInHierarchy == true)
                {
                    gameObject.SetActive(false);

                }
                return;
            }
            // The map result decides here. When transMap is null or has no entry for the name,
            // TargetNode ends up null even if UpdateTargetNode found one, so the BoneSocket
            // branches then do nothing.
            if (Type == BindingType.BT_BoneSocket && Collection.RefObjectNode != null)
            {
                UpdateTargetNode();

                Transform t = null;
                if (transMap != null)
                {
                    transMap.TryGetValue(TargetNodeName, out t);
                }
                if (t != null)
                {
                    TargetNode = t.gameObject;
                }
                else
                {
                    TargetNode = null;
                }
            }
            // Stores the caller's aim transform, which is null-logged, for the Transfrom
            // first-frame snap.
            if (Type == BindingType.BT_Transfrom && Collection.RefObjectNode != null)
            {
                CurAimTran = curAimTran;
                if (CurAimTran == null)
                {
                    Debug.LogError("failed to find CurAimTran!!!");
                }
            }

            // Resetting this lets the next playback snap again on its first positive play time.
            OldCurrentPlayTime = 0;
        }

        /// <summary>
        /// CurrentPlayTime from the previous OnUpdate. A change from zero to a positive value marks
        /// the first played frame.
        /// </summary>
        float OldCurrentPlayTime = 0.0f;
        /// <summary>
        /// In animation mode, the Ground, UnderFeet and BoneSocket modes write the world-space
        /// offset from the reference object into localPosition. Outside it, placement follows the
        /// game path.
        /// </summary>
        void OnEditorMode()
        {
            bool inAnim = NodeCollectionManager.instance.InAnimationMode();
            if (Type == BindingType.BT_Ground && Collection.RefObjectNode != null)
            {
                // Ground mode is placed only once per playback, then stays where it landed.
                if (OldCurrentPlayTime == 0 && CurrentPlayTime > 0)
                {
                    if (inAnim && Collection.RefRootBip01 != null)
                    {
                        // World offset from the reference object to RefRootBip01, with the height
                        // dropped so the effect sits at ground level.
                        Vector3 localPos = Collection.RefRootBip01.position;
                        localPos -= Collection.RefObjectNode.transform.position;
                        localPos.y = 0;
                        transform.localPosition = localPos;
                    }
                    else
                    {
                        // Setting the world position and then zeroing local y keeps the root's
                        // horizontal spot at the parent's height.
                        if (DirectBinding)
                        {
                            if (Collection.RefRootBip01 != null)
                            {
                                transform.position = Collection.RefRootBip01.position;
                                Vector3 localPos = transform.localPosition;
                                localPos.y = 0;
                                transform.localPosition = localPos;
                            }
                        }
                        else
                        {
                            transform.position = Collection.RefObjectNode.transform.position;
                            transform.rotation = Collection.RefObjectNode.transform.rotation;
                            transform.localScale = Collection.RefObjectNode.transform.localScale;
                        }
                    }
                }
            }
            // UnderFeet has no first-frame gate, so it follows the root or object on every update.
            if (Type == BindingType.BT_UnderFeet && Collection.RefObjectNode != null)
            {
                if (inAnim)
                {
                    if (Collection.RefRootBip01 != null)
                    {
                        Vector3 localPos = Collection.RefRootBip01.position;
                        localPos -= Collection.RefObjectNode.transform.position;
                        localPos.y = 0;
                        transform.localPosition = localPos;
                    }
                }
                else
                {
                    if (DirectBinding)
                    {
                        if (Collection.RefRootBip01 != null)
                        {
                            transform.position = Collection.RefRootBip01.position;
                            Vector3 localPos = transform.localPosition;
                            localPos.y = 0;
                            transform.localPosition = localPos;
                        }
                    }
                    else
                    {
                        transform.position = Collection.RefObjectNode.transform.position;
                        transform.rotation = Collection.RefObjectNode.transform.rotation;
                        transform.localScale = Collection.RefObjectNode.transform.localScale;
                    }
                }
            }
            if (Type == BindingType.BT_BoneSocket && TargetNode != null && Collection.RefObjectNode != null)
            {
                if (inAnim)
                {
                    // Unlike the feet modes, the height is kept so the effect stays at the bone's
                    // level.
                    Vector3 localPos = TargetNode.transform.position;
                    localPos -= Collection.RefObjectNode.transform.position;
                    transform.localPosition = localPos;
                }
                else
                {
                    if (DirectBinding)
                    {
                        transform.position = TargetNode.transform.position;
                    }
                    else
                    {
                        if (Collection.RefRootBip01 != null)
                        {
                            // Result: x and z equal the object's position plus the bone-minus-root
                            // offset, and y is the bone's world height. Example: bone (3,2,5),
                            // root (1,0.5,1), object (10,4,20) gives (12,2,24).
                            Vector3 localPos = TargetNode.transform.position;
                            localPos -= Collection.RefRootBip01.transform.position;
                            localPos.y = localPos.y + Collection.RefRootBip01.transform.position.y;
                            localPos += Collection.RefObjectNode.transform.position;
                            localPos.y = localPos.y - Collection.RefObjectNode.transform.position.y;
                            transform.position = localPos;
        
                            transform.rotation = Collection.RefObjectNode.transform.rotation;
                            transform.localScale = Collection.RefObjectNode.transform.localScale;
                        }
                    }
                }
            }
            // In animation mode, this copies the full reference transform every update. Outside
            // it, it snaps only the position once, to the aim transform if one is set, else to the
            // object.
            if (Type == BindingType.BT_Transfrom)
            {
                if (inAnim)
                {
                    if (Collection.RefObjectNode != null)
                    {
                        transform.position = Collection.RefObjectNode.transform.position;
                        transform.rotation = Collection.RefObjectNode.transform.rotation;
                        transform.localScale = Collection.RefObjectNode.transform.localScale;
                    }
                }
                else
                {
                    // The threshold of 0.01 admits a small positive previous time, where the game
                    // path requires exactly zero.
                    if (OldCurrentPlayTime < 0.01f && CurrentPlayTime > 0)
                    {
                        if (CurAimTran == null)
                        {
                            if (Collection.RefObjectNode != null)
                            {
                                transform.position = Collection.RefObjectNode.transform.position;
                            }
                        }
                        else
                        {
                            transform.position = CurAimTran.position;
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Runtime placement. It matches the editor path when not in animation mode, except for the
        /// first-frame threshold noted there.
        /// </summary>
        void OnGameMode()
        {
            if (Type == BindingType.BT_Ground && Collection.RefObjectNode != null)
            {
                // Same single placement on the first played frame as in the editor Ground branch.
                if (OldCurrentPlayTime == 0 && CurrentPlayTime > 0)
                {
                    if (DirectBinding)
                    {
                        if (Collection.RefRootBip01 != null)
                        {
                            transform.position = Collection.RefRootBip01.position;
                            Vector3 localPos = transform.localPosition;
                            localPos.y = 0;
                            transform.localPosition = localPos;
                        }
                    }
                    else
                    {
                        transform.position = Collection.RefObjectNode.transform.position;
                        transform.rotation = Collection.RefObjectNode.transform.rotation;
                        transform.localScale = Collection.RefObjectNode.transform.localScale;
                    }


                }
            }
            if (Type == BindingType.BT_UnderFeet && Collection.RefObjectNode != null)
            {

                // Tracks continuously, without the first-frame gate.
                if (DirectBinding)
                {
                    if (Collection.RefRootBip01 != null)
                    {
                        transform.position = Collection.RefRootBip01.position;
                        Vector3 localPos = transform.localPosition;
                        localPos.y = 0;
                        transform.localPosition = localPos;
                    }
                }
                else
                {
                    transform.position = Collection.RefObjectNode.transform.position;
                    transform.rotation = Collection.RefObjectNode.transform.rotation;
                    transform.localScale = Collection.RefObjectNode.transform.localScale;
                }

            }
            if (Type == BindingType.BT_BoneSocket && TargetNode != null && Collection.RefObjectNode != null)
            {

                if (DirectBinding)
                {
                    transform.position = TargetNode.transform.position;
                }
                else
                {
                    // Same offset formula as the editor path: horizontal offset from the root
                    // moved onto the object, with the bone's world height.
                    if (Collection.RefRootBip01 != null)
                    {
                        Vector3 localPos = TargetNode.transform.position;
                        localPos -= Collection.RefRootBip01.transform.position;
                        localPos.y = localPos.y + Collection.RefRootBip01.transform.position.y;
                        localPos += Collection.RefObjectNode.transform.position;
                        localPos.y = localPos.y - Collection.RefObjectNode.transform.position.y;
                        transform.position = localPos;
                        transform.rotation = Collection.RefObjectNode.transform.rotation;
                        transform.localScale = Collection.RefObjectNode.transform.localScale;
                    }
                }

            }
            if (Type == BindingType.BT_Transfrom && Collection.RefObjectNode != null)
            {
                // Position only; rotation and scale are left unchanged.
                if (OldCurrentPlayTime == 0 && CurrentPlayTime > 0)
                {
                    if (CurAimTran == null)
                    {
                        transform.position = Collection.RefObjectNode.transform.position;
                    }
                    else
                    {
                        transform.position = CurAimTran.transform.position;
                    }
                }
            }
        }

        public override void OnUpdate()
        {
            // Checked again each update so a change to the global quality takes effect
            // mid-playback.
            if (CheckActive(Level) == false)
            {
                if (gameObject.activeInHierarchy == true)
                {
                    gameObject.SetActive(false);

                }
                return;
            }
            // Placement runs only when Node is set, but the play time below is still recorded.
            if (Node != null)
            {
                base.OnUpdate();
                // Application.isEditor is true inside the Unity editor even in play mode, so the
                // editor path also runs there.
                if (UnityEngine.Application.isEditor)
                {
                    OnEditorMode();
                }
                else
                {
                    OnGameMode();
                }
            }

            // Must run after placement so the next update can tell whether this frame was the
            // first played one.
            OldCurrentPlayTime = CurrentPlayTime;
        }

    }
}
