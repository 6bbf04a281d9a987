// Stand-in for the engine's static services: Time, Debug, Random (seeded), Input/KeyCode, and the component attributes.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// fixedTime and unscaledTime just return time here, unlike Unity, where the fixed clock
        /// advances in fixed steps and the unscaled one ignores timeScale.
        /// </summary>
        public static float fixedTime => time;
        public static float unscaledTime => time;
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float fixedDeltaTime { get; internal set; } = 1f / 60f;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Events.Log("debug", message?.ToString() ?? "Null");
    }

    public static class Random
    {
        static System.Random rng = new System.Random(World.Seed);
        internal static void Reseed(int seed) => rng = new System.Random(seed);
        static float Next() => (float)rng.NextDouble();

        public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
        public static Vector3 insideUnitSphere
        {
            get { Vector3 v; do v = new Vector3(Next() * 2f - 1f, Next() * 2f - 1f, Next() * 2f - 1f); while (v.sqrMagnitude > 1f); return v; }
        }
        public static Vector3 onUnitSphere
        {
            get { Vector3 v; do v = insideUnitSphere; while (v.sqrMagnitude < 1E-06f); return v.normalized; }
        }
        public static Vector2 insideUnitCircle
        {
            get { Vector2 v; do v = new Vector2(Next() * 2f - 1f, Next() * 2f - 1f); while (v.sqrMagnitude > 1f); return v; }
        }
        public static Quaternion rotation
        {
            get
            {
                double u1 = rng.NextDouble(), u2 = rng.NextDouble() * 2 * Math.PI, u3 = rng.NextDouble() * 2 * Math.PI;
                double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only None and the letter keys are defined here; Unity's KeyCode has many more members,
        /// and A to Z match its values 97 to 122.
        /// </summary>
        None = 0,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    // Keys are pressed and released by the host (StandIn.Keys); "down"/"up" last until the end of the next step.
    public static class Input
    {
        public static bool GetKey(KeyCode key) => Keys.held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Keys.down.Contains(key);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public int order { get; }
        public DefaultExecutionOrder(int order) { this.order = order; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
