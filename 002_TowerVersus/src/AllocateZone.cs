/*
 * Holds a start index and a cap, plus a current index that starts at the start index and is moved
 * by SetCurrent.
 */
namespace TowerVersus
{
    public struct AllocateZone
    {
        public int index;
        public int cap;
        public int currentIndex;

        public AllocateZone(int i, int c)
        {
            index = i;
            cap = c;
            currentIndex = i;
        }

        public void SetCurrent(int i)
        {
            currentIndex = i;
        }
    }
}
