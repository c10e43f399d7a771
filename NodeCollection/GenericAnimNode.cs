/*
 * Poses Node from AnimClip and, in builds, hands playback to a child Animator. In the editor,
 * every OnUpdate samples the clip at CurrentPlayTime, so scrubbing the time drives the pose. In
 * builds, OnUpdate samples the clip once and enables the Animator when CurrentPlayTime first goes
 * above zero. When CurrentPlayTime then stays the same between two updates, it samples the final
 * pose and disables the Animator. OnEnable resets this state and OnDisable stops it.
 */
using UnityEngine;

namespace NodeCollection
{
	public class GenericAnimNode : BaseAnimNode
	{
        public GameObject Node;
        public AnimationClip AnimClip;
        public float CurrentPlayTime = 0f;
		/// <summary>
		/// Multiplied by the collection's speed in SetAnimatorSpeed.
		/// </summary>
		public float animSpeed = 1f;
        private float lastPlayTime = 0f;
        private float startTime = 0f;
        private bool animationStarted = false;
        private bool animationStopped = false;
        private bool sampled = false;

        private Animator animator = null;
 
        void OnEnable() {
            if (animator == null)
            {
                // GetComponentInChildren also checks this object itself.
                animator = GetComponentInChildren<Animator>();
            }
 
            if (!Application.isEditor)
            {
                animationStarted = false;
                animationStopped = false;
                CurrentPlayTime = 0f;
                lastPlayTime = 0f;
                sampled = false;
            }
        }
 
        void OnDisable() {
            if (!Application.isEditor)
            {
                StopAnimation();
            }
        }
 
        void StopAnimation()
        {
            if ((animator != null) && (animator.enabled))
            {
                animator.enabled = false;
            }
 
            animationStarted = false;
            animationStopped = true;
            sampled = false;
        }
 

        public override void OnUpdate() {
            if (Application.isEditor)
            {
		        if (Node != null && AnimClip != null) {
		            Node.SampleAnimation(AnimClip, CurrentPlayTime);
            	}
            } else {
     
                if (animationStopped)
                {
                    return;
                }
     
                // Sets the pose at CurrentPlayTime once per enable, before the Animator takes
                // over.
                if (!sampled)
                {
                    sampled = true;
                    if (AnimClip != null)
                    {
                        Node.SampleAnimation(AnimClip, CurrentPlayTime);
                    }
                }

                if ((CurrentPlayTime > 0f) && (!animationStarted))
                {
                    // Without an Animator, animationStarted stays false, so the stop step below
                    // never runs.
                    if (animator != null)
                    {
                        startTime = Time.time;
                        animationStarted = true;
                        if ((animator != null) && (!animator.enabled))
                        {
                            animator.enabled = true;
                            animator.speed = animSpeed;
                        }
                    }
                }
     
                // Stops once the time has stopped advancing; for example, 0.5 on two consecutive
                // updates samples the pose at 0.5 and disables the Animator. Resetting startTime
                // keeps this from running twice.
                if ((animationStarted) && (CurrentPlayTime == lastPlayTime) && (startTime > 0f))
                {
                    startTime = 0f;
                    if (AnimClip != null)
                    {
                        Node.SampleAnimation(AnimClip, CurrentPlayTime);
                    }
                    StopAnimation();
                }
     
                lastPlayTime = CurrentPlayTime;
            }
		}

        public override void  SetAnimatorSpeed(float speed) {
            // Only changes speed while the Animator is running; before start, animSpeed alone is
            // applied.
            if (animator != null && animationStarted && !animationStopped) {
                animator.speed = animSpeed * speed;
            }
        }


        /// <summary>
        /// The clip length is what GetMaxPlayingTime on the collection compares.
        /// </summary>
        public override float GetPlayingTime() {
            if (AnimClip != null) {
                return AnimClip.length;
            }
            return 0;
        }
	}
}
