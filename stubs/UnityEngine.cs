// Stand-in for the Unity engine's types that the mod calls: vector math and a clock that the host
// sets each frame. Nothing is rendered and there is no physics.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public Vector3 normalized => this * (1f / MathF.Sqrt(Dot(this, this)));

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a) => a * -1f;
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        // Takes away the part along the plane's normal.
        public static Vector3 ProjectOnPlane(Vector3 v, Vector3 normal) =>
            v + -(normal * (Dot(v, normal) / Dot(normal, normal)));

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    // Keeps only the direction it faces, which is all the host shows of a rotation.
    public struct Quaternion
    {
        public Vector3 forward;

        public static Quaternion LookRotation(Vector3 forward) => new Quaternion { forward = forward };
    }

    // Nothing is drawn, so colours carry no value.
    public struct Color
    {
        public static Color cyan, green, white, yellow, magenta;
    }

    public class Transform
    {
        public Vector3 position, forward;
    }

    public static class Time
    {
        public static float time, deltaTime;
    }
}

namespace Il2CppSystem
{
    public class Nullable<T>
    {
        public readonly T Value;

        public Nullable(T value) => Value = value;
    }
}
