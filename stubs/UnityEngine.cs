/*
 * Stand-in for Unity's UnityEngine assembly, which cannot be had here: only the members that the
 * mod and a scene set up around it use. Object carries the instance name Unity gives an object.
 */
namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class MonoBehaviour : Object
    {
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max)
        {
            return System.Math.Clamp(value, min, max);
        }

        public static float Ceil(float f)
        {
            return System.MathF.Ceiling(f);
        }
    }
}
