/*
 * Follows the collection's reference object and switches between the scene's main camera and a
 * camera below this node. Each OnUpdate copies RefObjectNode's position and rotation and enables
 * exactly one of the two cameras according to Triggered. OnPreUpdate starts a coroutine pair that
 * damps one camera's position toward the other and stops the damping after SmoothCameraTime
 * seconds.
 */
using UnityEngine;
using System.Collections;

namespace NodeCollection
{
	public class CameraAnimNode : GenericAnimNode
	{
        public bool Triggered = false;
        GameObject MainCamera;
        Camera EffectCamera;
        Vector3 _SmoothVelocity = Vector3.zero;
        /// <summary>
        /// Serves both as the wait before the smoothing stops and as the SmoothDamp smoothing time.
        /// </summary>
        float SmoothCameraTime = 23.1f;

        void Start()
        {
                MainCamera = GameObject.FindGameObjectWithTag("MainCamera");
                EffectCamera = GetComponentInChildren<Camera>();
        }

        IEnumerator SmoothMoveCamera(bool val)
        {
            // Started by name because a coroutine started with a string can only be stopped with
            // that same string.
            StartCoroutine("DoSmoothing", val);
            yield return new WaitForSeconds(SmoothCameraTime);
            StopCoroutine("DoSmoothing");
        }

        IEnumerator DoSmoothing(bool val)
        {
            Camera targetCamera;
            Camera originalCamera;

            // When val is true, the main camera moves toward the effect camera; when false, the
            // effect camera moves toward the main camera. _SmoothVelocity carries over between
            // runs.
            if (val)
            {
                targetCamera = MainCamera.camera;
                originalCamera = EffectCamera;
            }
            else
            {
                targetCamera = EffectCamera;
                originalCamera = MainCamera.camera;
            }
            while(true)
            {
                targetCamera.transform.position = Vector3.SmoothDamp(targetCamera.transform.position, originalCamera.transform.position, ref _SmoothVelocity, SmoothCameraTime);
                yield return null;
            }
        }

        void TriggerEffect(bool val)
        {
            MainCamera.camera.enabled = !val;
            EffectCamera.enabled = val;
        }

        public override void OnPreUpdate()
        {
            StartCoroutine(SmoothMoveCamera(true));
        }

        public override void OnUpdate() {
            base.OnUpdate();
            // Both cameras must have been found in Start; until then, the node does nothing.
            if (MainCamera == null || EffectCamera == null) return;
            transform.position = Collection.RefObjectNode.transform.position;
            transform.rotation = Collection.RefObjectNode.transform.rotation;
            if (Triggered)
            {
                MainCamera.camera.enabled = false;
                EffectCamera.enabled = true;
            } else
            {
                EffectCamera.enabled = false;
                MainCamera.camera.enabled = true;
            }
        }

	}
}
