// Stand-in for the Unity engine (not Unity itself): the maths types that the scripts use. A 2D
// game turns only about z, so a Quaternion here is an angle about z in degrees.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 up => new Vector2(0, 1);
        public float sqrMagnitude => x * x + y * y;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector2 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;

        public static float Distance(Vector2 a, Vector2 b)
        {
            return (a - b).magnitude;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y)
        {
            this.x = x;
            this.y = y;
            z = 0;
        }

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Vector2Int
    {
        public int x;
        public int y;

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Quaternion
    {
        private float _angle;

        public static Quaternion identity => new Quaternion();
        public Vector3 eulerAngles => new Vector3(0, 0, Repeat(_angle));

        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion { _angle = z };
        }

        // The rotation about z whose up points along upwards.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            return Euler(0, 0, Mathf.Atan2(-upwards.x, upwards.y) * Mathf.Rad2Deg);
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float delta = Repeat(to._angle - from._angle + 180) - 180;
            return Math.Abs(delta) <= maxDegreesDelta ? to : Euler(0, 0, from._angle + Math.Sign(delta) * maxDegreesDelta);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float angle = rotation._angle * Mathf.Deg2Rad;
            return new Vector3(point.x * MathF.Cos(angle) - point.y * MathF.Sin(angle), point.x * MathF.Sin(angle) + point.y * MathF.Cos(angle), point.z);
        }

        private static float Repeat(float angle)
        {
            float result = angle - MathF.Floor(angle / 360) * 360;
            return result >= 360 ? 0 : result;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin => x;
        public float xMax => x + width;
        public float yMin => y;
        public float yMax => y + height;
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;
        public const float Infinity = float.PositiveInfinity;

        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static int RoundToInt(float f) => (int)MathF.Round(f);

        public static bool Approximately(float a, float b)
        {
            return MathF.Abs(b - a) < MathF.Max(1e-6f * MathF.Max(MathF.Abs(a), MathF.Abs(b)), float.Epsilon * 8);
        }
    }

    public static class Random
    {
        private static readonly System.Random _random = new System.Random();

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)(_random.Next() / (double)(int.MaxValue - 1)) * (maxInclusive - minInclusive);
        }

        // The upper end excluded.
        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive > minInclusive ? _random.Next(minInclusive, maxExclusive) : minInclusive;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public static Color green => new Color { g = 1, a = 1 };
    }

    // Draws nothing here.
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }
}
