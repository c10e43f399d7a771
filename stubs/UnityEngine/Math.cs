// Stands in for the Unity engine (4.x API), which is not rebuilt here: vectors, rotations and
// animation clips with linear curves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

        internal static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        internal static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
        internal static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        internal static Vector3 Unscale(Vector3 a, Vector3 b) { return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z); }

        /// <summary>
        /// A critically damped spring over this frame's Time.deltaTime: it moves toward the target
        /// without overshooting and is about nine tenths of the way there after smoothTime.
        /// </summary>
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
        {
            // Unity's SmoothDamp uses 2 / smoothTime here and clamps the speed to maxSpeed; this
            // stub uses 4 / smoothTime with no speed limit, so it settles sooner than Unity does.
            float omega = 4f / smoothTime, dt = Time.deltaTime;
            float decay = (float)Math.Exp(-omega * dt);
            Vector3 offset = current - target;
            Vector3 rate = currentVelocity + offset * omega;
            Vector3 next = (offset + rate * dt) * decay;
            currentVelocity = (currentVelocity - rate * (omega * dt)) * decay;
            if (Dot(next, offset) < 0f)
            {
                next = zero;
                currentVelocity = zero;
            }
            return target + next;
        }

        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z); }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        internal static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>Keys joined by straight lines, held flat before the first and after the last.</summary>
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>
        /// Unity's Keyframe(time, value) has flat tangents, so Unity eases in and out between such
        /// keys rather than joining them with straight lines; the two agree at the keys and, for
        /// two keys, at their midpoint.
        /// </summary>
        public float Evaluate(float time)
        {
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; ++i)
            {
                if (time <= keys[i].time)
                {
                    float f = (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * f;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    /// <summary>Curves on one axis of a Vector3 property, such as "localPosition.x" of a Transform.</summary>
    public class AnimationClip : Object
    {
        readonly List<(string path, Type type, string property, AnimationCurve curve)> curves = new List<(string, Type, string, AnimationCurve)>();

        public float length { get { return curves.Count == 0 ? 0f : curves.Max(c => c.curve.keys[c.curve.keys.Length - 1].time); } }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves.Add((relativePath, type, propertyName, curve));
        }

        internal void Sample(GameObject root, float time)
        {
            foreach (var c in curves)
            {
                Transform target = root.transform.Find(c.path);
                Component component = target == null ? null : target.gameObject.components.FirstOrDefault(c.type.IsInstanceOfType);
                if (component == null) continue;
                string[] parts = c.property.Split('.');
                PropertyInfo property = c.type.GetProperty(parts[0]);
                object vector = property.GetValue(component);
                typeof(Vector3).GetField(parts[1]).SetValue(vector, c.curve.Evaluate(time));
                property.SetValue(component, vector);
            }
        }
    }
}
