/*
 * Base class for nodes that sit directly under an AnimNodeCollection, which calls OnBegin,
 * OnUpdate, GetPlayingTime and SetAnimatorSpeed on them. Each default does nothing or returns
 * zero, so a subclass overrides only what it needs.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NodeCollection{
    [ExecuteInEditMode]
    public abstract class BaseAnimNode : MonoBehaviour {
        private AnimNodeCollection _Collection;
        /// <summary>
        /// Looks up the nearest AnimNodeCollection on this object or its parents once, then caches
        /// it.
        /// </summary>
        public AnimNodeCollection Collection {
            get {
                if (_Collection == null) {
                    _Collection = GetComponentInParent<AnimNodeCollection>();
                }
                return _Collection;
            }
        }

        Animator rootAnimator = null;

        public virtual void OnUpdate() {
        }

        public virtual void  OnBegin(Dictionary<string, Transform> transMap, Transform curAimTran) {
        }

        public virtual void OnPreUpdate() {
        }
        public virtual float GetPlayingTime() {
            return 0f;
        }
        public virtual void  SetAnimatorSpeed(float speed) {
            
        }
    }
}
