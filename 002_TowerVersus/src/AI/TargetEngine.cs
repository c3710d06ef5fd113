/*
 * Keeps two lane target fronts and an AStar engine in step as towers and fences change, and
 * answers targeting and creep-direction queries from them. Each tower or fence change is followed
 * by FinishGenerations on the AStar engine. The parameterless constructor only allocates the
 * two-slot front array. The TowerBase overload fills both slots, and AddTower, RemoveTower and
 * GetTarget all dereference them.
 */
using Microsoft.Xna.Framework;

namespace TowerVersus.AI
{
    public class TargetEngine
    {
        private TargetFront[] fronts;
        private readonly AStar starEngine;

        public AStar StarEngine
        {
            get
            {
                return starEngine;
            }
        }

        public TargetEngine()
        {
            fronts = new TargetFront[2];
            starEngine = new AStar();
        }

        public TargetEngine(TowerBase t)
            : this()
        {
            fronts[0] = new TargetFront(-1, t);
            fronts[1] = new TargetFront(1, t);
        }

        public void AddTower(TowerBase t)
        {
            fronts[0].AddTower(t);
            fronts[1].AddTower(t);

            AddStarTower(t);
        }

        public void AddStarTower(TowerBase t)
        {
            // A MainTower is registered with the AStar engine as a goal. Every other tower goes in
            // through AddTower.
            if (t is MainTower)
                starEngine.AddGoalTower(t);
            else
                starEngine.AddTower(t);

            FinishGenerations();
        }

        public void RemoveTower(TowerBase t)
        {

            fronts[0].RemoveTower(t);
            fronts[1].RemoveTower(t);

            StarEngine.RemoveTower(t);

            FinishGenerations();
        }

        public void FinishGenerations()
        {
            starEngine.FinishGenerations();
        }

        public AStarTile GetSpeedPath(Vector2 v)
        {
            return starEngine.GetCreepDirection(v);
        }

        public TowerBase GetTarget(Vector2 v)
        {
            // A negative X picks front 0, which was built with -1. Zero or positive X picks front
            // 1. For example, v.X = -0.2 selects front 0, and v.Y then picks the tower within that
            // lane.
            int lane = (v.X < 0) ? 0 : 1;
            return fronts[lane].GetTower(v.Y);
        }

        public void Update()
        {
            // The AStar search advances two iterations per game update.
            StarEngine.Iterate();
            StarEngine.Iterate();
        }

        public void AddFence(Tower tower, Tower t, TowerFence f)
        {
            StarEngine.AddFence(tower, t, f);
            FinishGenerations();
        }

        public void RemoveFence(TowerFence tf)
        {
            StarEngine.RemoveFence(tf);
            FinishGenerations();
        }
    }
}
