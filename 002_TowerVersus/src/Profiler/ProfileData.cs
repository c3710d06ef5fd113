/*
 * Pairs a float start with a float length, both set together by the constructor.
 */
namespace TowerVersus.Profiler
{
    public struct ProfileData
    {
        public float start;
        public float length;

        public ProfileData(float s, float l)
        {
            start = s;
            length = l;
        }
    }
}
