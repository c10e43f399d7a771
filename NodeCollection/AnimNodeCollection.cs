/*
 * Groups the effect nodes under one effect object, attaches the effect to a shared scene root,
 * finds a root bone inside a referenced object tree, and drives the child nodes each frame. Awake
 * resolves the bone, hides the reference tree during play and caches particle systems, and
 * OnEnable caches the direct child nodes once. BeginAnim rebinds to the given armature, clears the
 * particles and starts each direct child node. Update then calls OnUpdate, which decides whether
 * this collection is blocked, samples the reference tree and forwards OnUpdate to the cached
 * nodes. The static helpers search transform hierarchies by instance or by name.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NodeCollection
{
    [ExecuteInEditMode]
    public class AnimNodeCollection : MonoBehaviour
    {
        /// <summary>
        /// Filled in by UpdateRootNode from RefObjectNode's hierarchy, and cleared by BeginAnim
        /// when the armature changes.
        /// </summary>
        public Transform RefRootBip01; // 根骨骼引用
        public GameObject RefObjectNode; // 引用物件树节点
        public AnimationClip AnimClip; // 视觉对象动作

        /// <summary>
        /// Set to true at the end of BeginAnim, after every direct child node has received OnBegin.
        /// </summary>
        public bool IsBegin = false;

        [HideInInspector]
        public string RootNodeName = ""; // 统一动作骨骼

        /// <summary>
        /// Time in seconds at which OnUpdate samples AnimClip on RefObjectNode.
        /// </summary>
        public float CurrentPlayTime = 0f;  	// 当前动作播放时间
        /// <summary>
        /// When true, OnUpdate returns before sampling anything or forwarding to the child nodes.
        /// </summary>
        private bool _BlockUpdate = false; // 屏蔽动画

        /// <summary>
        /// Looked up lazily on the first SetAnimatorSpeed call and kept afterwards.
        /// </summary>
        private Animator myAnimator = null;

        [HideInInspector]
        public bool bMainObj = true;

        /// <summary>
        /// Direct children only, cached once by OnEnable; OnUpdate and SetAnimatorSpeed skip
        /// entries whose component has since been destroyed.
        /// </summary>
        private List<BaseAnimNode> childNodes = new List<BaseAnimNode>();
        /// <summary>
        /// Includes inactive particle systems, because BeginAnim must reach them all.
        /// </summary>
        private ParticleSystem[] particles;
        /// <summary>
        /// Static, so every collection parents itself under the same object.
        /// </summary>
        private static GameObject _EffectRoot = null;
        /// <summary>
        /// Lazily looks up an object tagged EffectRoot, and creates one at the world origin with
        /// identity transform only when none exists.
        /// </summary>
        public static GameObject EffectRoot {
            get {
                if (_EffectRoot == null) {
                    // 没有初始化EffectRoot
                    _EffectRoot = GameObject.FindWithTag("EffectRoot");
                    if (_EffectRoot == null) {
                        _EffectRoot = new GameObject("EffectRoot");
                        _EffectRoot.tag = "EffectRoot";
                        _EffectRoot.transform.parent = null;
                        _EffectRoot.transform.localPosition = Vector3.zero;
                        _EffectRoot.transform.localScale = Vector3.one;
                        _EffectRoot.transform.localRotation = Quaternion.identity;
                    }
                }
                return _EffectRoot;
            }
        }
        /// <summary>
        /// In the editor, OnUpdate overwrites this flag on every call, so a value set from outside
        /// only lasts outside the editor.
        /// </summary>
        public void SetBlockUpdate(bool val) {
            _BlockUpdate = val;
        }

        // 寻找物体存在于动作中节点树的索引
        public static int FindContainChildIndex(GameObject root, GameObject obj) {
            for (int i = 0; i < root.transform.childCount; ++i)
            {
                Transform t = root.transform.GetChild(i);
                Transform find = FindChildRecursive(t, obj);
                if (find != null) {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Depth-first pre-order search that compares instance IDs, so only that exact object
        /// matches; returns the first hit or null.
        /// </summary>
        public static Transform FindChildRecursive(Transform current, GameObject obj)
        {
            if (current.gameObject.GetInstanceID() == obj.GetInstanceID()) return current;

            foreach (Transform trans in current) {
                Transform t = FindChildRecursive(trans, obj);
                if (t != null) {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first pre-order search that tests current itself first; when names are duplicated,
        /// the earliest match in that order wins.
        /// </summary>
        public static GameObject FindFirstByName(GameObject current, string name) {
            if (current.name == name) return current;
            foreach (Transform trans in current.transform) {
                GameObject find = FindFirstByName(trans.gameObject, name);
                if (find) {
                    return find;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks up to the scene root, prepending each name; C under B under A yields "A/B/C".
        /// </summary>
        public static string GetFullPath(GameObject go)
        {
            var parent = go.transform;
            var path = new List<string>();
            path.Add(parent.name);
            while (parent.parent != null)
            {
                parent = parent.parent;
                path.Insert(0, parent.name);
            }

            return string.Join("/", path.ToArray());
        }
    	
        /// <summary>
        /// Tries three names in turn. Step 1 overrides any existing bone when the configured name
        /// is found, while steps 2 and 3 run only if no bone is set yet. When no name matches, the
        /// previous bone is kept.
        /// </summary>
        public void UpdateRootNode() {
            if (RefObjectNode != null) {
                GameObject go;

                // 1.优先从根节点配置查找
                if (RootNodeName != "")
                {
                    go = FindFirstByName(RefObjectNode, RootNodeName);
                    if (go != null) RefRootBip01 = go.transform;
                }
    			
                // 2.次优先从本地引用找查找
                if (RefRootBip01 == null) {
                    go = FindFirstByName(RefObjectNode, "Bip01");
                    if (go != null) RefRootBip01 = go.transform;
                }

                // 3.最后从默认静态查找
                if (RefRootBip01 == null) {
                    go = FindFirstByName(RefObjectNode, "root");
                    if (go != null) RefRootBip01 = go.transform;
                }
    			
            }
        }

        // Use this for initialization
        void Awake()
        {
            UpdateRootNode();
            if (RefObjectNode != null) {
                // With ExecuteInEditMode the reference tree stays visible for editing, but it is
                // hidden once the game plays.
                RefObjectNode.SetActive(!Application.isPlaying);
            }
            particles = GetComponentsInChildren<ParticleSystem>(true);
        }

        public void BeginAnim(GameObject ArmGameObj, Dictionary<string, Transform> transMap, Transform curAimTran) {
            transform.parent = EffectRoot.transform;
            if (ArmGameObj != null) {
                // Switching to another armature drops the old bone, so the fallback searches run
                // on the new tree instead of keeping a bone from the old one.
                if (ArmGameObj != RefObjectNode) RefRootBip01 = null;
                RefObjectNode = ArmGameObj;
                UpdateRootNode();
                // Copies the armature parent's scale so the effect matches a scaled character.
                if (ArmGameObj.transform.parent != null)
                    transform.localScale = ArmGameObj.transform.parent.localScale;
            }
            // Particles left over from an earlier run are cleared and hidden before the nodes
            // start.
            if (particles != null) {
                for (int i = 0; i < particles.Length; ++i) {
                    particles[i].Clear();
                    particles[i].gameObject.SetActive(false);
                }
            }
            // Reads the current direct children rather than the childNodes cache, so nodes added
            // after OnEnable also get OnBegin.
            foreach (Transform c in gameObject.transform) {
                BaseAnimNode node = c.GetComponent<BaseAnimNode>();

                if (node != null) {
                    node.OnBegin(transMap, curAimTran);
                }
            }
            IsBegin = true;
            // Reaches this object and all of its descendants; DontRequireReceiver stops Unity from
            // logging an error when nothing handles the message.
            gameObject.BroadcastMessage("OnBeginAnim", ArmGameObj, SendMessageOptions.DontRequireReceiver);
        }

        public void DestroyEffect() {
            // Detaching and deactivating take effect at once, so the effect leaves EffectRoot and
            // stops updating before the deferred destroy runs.
            transform.parent = null;
            gameObject.SetActive(false);
            DestroyObject(gameObject);
        }

        /// <summary>
        /// If another direct child shares obj's name, appends "_i" with the smallest free i.
        /// Example: obj "Fx" with siblings "Fx" and "Fx_0" becomes "Fx_1". obj itself is never
        /// compared.
        /// </summary>
        public void MakeUniqueName(GameObject obj) {
            // 自动修改名字
            bool hasChild = false;
            foreach (Transform c in gameObject.transform) {
                if (c.gameObject != obj && c.gameObject.name == obj.name) {
                    hasChild = true;
                    break;
                }
            }
            if (!hasChild) {
                return;
            }

            // Open-ended loop; it ends once a suffix no sibling uses is found.
            for (int i = 0; ; ++i) {
                string newName = obj.name + "_" + i.ToString();
                bool taken = false;
                foreach (Transform c in gameObject.transform) {
                    if (c.gameObject != obj && c.gameObject.name == newName) {
                        taken = true;
                        break;
                    }
                }
                if (!taken) {
                    obj.name = newName;
                    break;
                }
            }
        }

        /// <summary>
        /// Takes the largest of the own clip length and each direct child's GetPlayingTime; the
        /// result is 0 when there is neither. Example: clip 1.5 and a child returning 2.0 give 2.0.
        /// </summary>
        public float GetMaxPlayingTime() {
            float playingTime = 0;
            if (AnimClip != null) {
                playingTime = System.Math.Max(AnimClip.length, playingTime);
            }
            foreach (Transform c in gameObject.transform) {
                BaseAnimNode node = c.GetComponent<BaseAnimNode>();
                if (node != null) {
                    playingTime = System.Math.Max(node.GetPlayingTime(), playingTime);
                }
            }
            return playingTime;
        }

        /// <summary>
        /// Children are only told when this object has an Animator and the speed actually changes,
        /// so repeated calls with the same speed do nothing.
        /// </summary>
        public void SetAnimatorSpeed(float speed) {
            if (myAnimator == null) {
                myAnimator = GetComponent<Animator>();
            }
            if (myAnimator != null && myAnimator.speed != speed) {
                myAnimator.speed = speed;
                for (int i = 0; i < childNodes.Count; ++i) {
                    if (childNodes[i] != null) {
                        childNodes[i].SetAnimatorSpeed(speed);
                    }
                }
            }
        }

        public void OnUpdate() {
            // In edit mode, only the selected collection updates while in animation mode, and all
            // are blocked otherwise. Play mode inside the editor never blocks. In builds, the flag
            // keeps whatever SetBlockUpdate set.
            if (Application.isEditor) {
                // 编辑器下，选中哪个，则只编辑哪个
                if (NodeCollectionManager.instance.InAnimationMode()) {
                    SetBlockUpdate(NodeCollectionManager.instance.SelectObject() != gameObject);
                } else {
                    SetBlockUpdate(true);
                }
                if (Application.isPlaying) {
                    SetBlockUpdate(false);
                }
            }
            if (_BlockUpdate) return;

            bool EditorUpdateAnimator = NodeCollectionManager.instance.InAnimationMode();
            // The whole reference tree is posed from AnimClip only while the manager reports
            // animation mode.
            if (EditorUpdateAnimator && RefObjectNode != null && AnimClip != null)
            {
                RefObjectNode.SampleAnimation(AnimClip, CurrentPlayTime);
            }
            // 动作执行时，采样节点
            for (int i = 0; i < childNodes.Count; ++i) {
                if (childNodes[i] != null) {
                    childNodes[i].OnUpdate();
                }
            }
        }

        void Update() {
            OnUpdate();
        }

        void OnEnable() {
            // The cache is built once, so re-enabling does not rebuild it or pick up new children.
            if (childNodes.Count > 0) {
                return;
            }
            for (int i = 0; i < transform.childCount; ++i) {
                BaseAnimNode node = transform.GetChild(i).GetComponent<BaseAnimNode>();
                if (node != null) {
                    childNodes.Add(node);
                }
            }
        }
    }
}
