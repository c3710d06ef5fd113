using System.Collections.Generic;

namespace TowerVersus.AI
{
    /// <summary>
    /// The towers that creeps coming in from one side of the field face. Each tower is nearest to some
    /// stretch of that side's starting line (sideways distances count half); the front keeps those
    /// stretches from top to bottom, so a creep's height picks its target.
    /// </summary>
    public class TargetFront
    {
        private readonly float startingLine;
        private readonly List<TowerMetadata> towers;
        private readonly List<TowerMetadata> front;

        public TargetFront(int side, TowerBase t)
        {
            // The side index is used directly as the line's horizontal coordinate.
            startingLine = side;
            towers = new List<TowerMetadata>(150);
            front = new List<TowerMetadata>(150);
            AddTower(t);
        }

        public void AddTower(TowerBase t)
        {
            towers.Add(new TowerMetadata(t, startingLine));
            BuildFront();
        }

        public void RemoveTower(TowerBase t)
        {
            // Removes every entry for this tower, including duplicates.
            towers.RemoveAll(m => m.Tower == t);
            BuildFront();
        }

        /// <summary>
        /// The tower nearest to the starting line at this height, or null when there is none.
        /// </summary>
        public TowerBase GetTower(float y)
        {
            // front runs top to bottom, so the first stretch whose lower end is at or below y owns
            // it.
            foreach (TowerMetadata m in front)
            {
                if (y >= m.EndVert)
                {
                    return m.Tower;
                }
            }
            // Only reached for y below the last EndVert of -1.
            if (front.Count > 0)
            {
                return front[front.Count - 1].Tower;
            }
            return null;
        }

        /// <summary>
        /// Lower envelope of the towers' distances along the line: towers higher up own the line above
        /// their pivot with the next one down.
        /// </summary>
        private void BuildFront()
        {
            towers.Sort((a, b) => b.Position.Y.CompareTo(a.Position.Y));
            front.Clear();
            foreach (TowerMetadata m in towers)
            {
                // Of two towers at the same height, only the one nearer the line is kept.
                if (front.Count > 0 && front[front.Count - 1].SameHeight(m))
                {
                    if (front[front.Count - 1].LengthSq <= m.LengthSq)
                    {
                        continue;
                    }
                    front.RemoveAt(front.Count - 1);
                }
                // 1 and -1 bound the line here. A tower starts out owning everything from the top.
                float pivot = 1;
                while (front.Count > 0)
                {
                    pivot = front[front.Count - 1].GetPivot(m);
                    // A pivot at or above the previous tower's start leaves that tower nothing, so
                    // it is dropped and the test repeats.
                    if (pivot < front[front.Count - 1].StartVert)
                    {
                        break;
                    }
                    front.RemoveAt(front.Count - 1);
                    pivot = 1;
                }
                if (pivot <= -1)
                {
                    //never the nearest on this side
                    continue;
                }
                if (front.Count > 0)
                {
                    // The previous tower now ends where this one begins.
                    front[front.Count - 1].EndVert = pivot;
                }
                m.StartVert = pivot;
                // Runs to the bottom until a later, lower tower cuts it short.
                m.EndVert = -1;
                front.Add(m);
            }
        }
    }
}
