/*
 * Keeps the global effect-quality and camera-shake switches on a lazily found or created singleton
 * component. The instance lookup creates its GameObject when needed.
 */
using UnityEngine;
using System.ComponentModel;

namespace NodeCollection
{
    public class NodeCollectionManager : MonoBehaviour
    {
        //特效开关
        public enum EffectQuality
        {
            [Description("高")]
            EQ_High,
            [Description("中")]
            EQ_Medium,
            [Description("低")]
            EQ_Low,
        }

        /// <summary>
        /// Read by EffectAnimNode on every CheckActive call, so changes apply on the next update.
        /// </summary>
        public EffectQuality GlobalEffectQuality = EffectQuality.EQ_High;

        //屏震开关
        public bool GlobalCameraShake = true;


        private static GameObject _nodeCollectionManager = null;
        /// <summary>
        /// Looks up the object by name first. Only a newly created object is marked
        /// DontDestroyOnLoad. Unity's null check also triggers a new lookup after the object is
        /// destroyed.
        /// </summary>
        public static GameObject nodeCollectionManager
        {
            get
            {
                if (_nodeCollectionManager == null)
                {
                    _nodeCollectionManager = GameObject.Find("NodeCollectionManager");
                    if (_nodeCollectionManager == null)
                    {
                        _nodeCollectionManager = new GameObject("NodeCollectionManager");
                        UnityEngine.Object.DontDestroyOnLoad(_nodeCollectionManager);
                    }
                }
                return _nodeCollectionManager;
            }
        }

        protected static NodeCollectionManager _instance = null;
        protected static System.Type type = typeof(NodeCollectionManager);

        /// <summary>
        /// Reuses an existing component on the shared object, or else adds one of the stored type.
        /// </summary>
        public static NodeCollectionManager instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = nodeCollectionManager.GetComponent<NodeCollectionManager>();
                    if (_instance == null)
                    {
                        _instance = (NodeCollectionManager)nodeCollectionManager.AddComponent(type);
                    }
                }
                return _instance;
            }
        }


        /// <summary>
        /// Base defaults: not in animation mode, no selection, not editor.
        /// </summary>
        public virtual bool InAnimationMode()
        {
            return false;
        }


        public virtual UnityEngine.Object SelectObject()
        {
            return null;
        }

        public virtual bool IsEditor()
        {
            return false;
        }
    }
}
