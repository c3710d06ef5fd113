/*
 * Checks DrawList's queued changes: adds, changes and removes are only applied at the draw side's
 * first draw call of a frame, LaserLightingDraw here. Applied instructions land in
 * enemyDrawInstructions grouped by the model index in miscData, and a removed index is handed out
 * again once.
 */
using Microsoft.Xna.Framework;
using TowerVersus.DrawThread;
using Xunit;

namespace TowerVersus.Tests
{
    public class DrawListTests
    {
        /// <summary>
        /// miscData carries the model index that picks the instruction's bucket.
        /// </summary>
        private static DrawInstruction Creep(int model)
        {
            DrawInstruction di = new DrawInstruction(0, DrawType.Creep, Vector2.Zero, 0f, Color.White);
            di.miscData = model;
            return di;
        }

        [Fact]
        public void TheDrawSideTakesChangesInOrderAndRemovedIndicesAreGivenAgain()
        {
            // Built with null arguments.
            DrawList dl = new DrawList(null, null);
            int a = dl.AddInstruction(Creep(0));
            int b = dl.AddInstruction(Creep(1));
            Assert.True(a > 0 && b > 0 && a != b);
            // Nothing is visible to the draw side before its first draw call.
            Assert.Empty(dl.enemyDrawInstructions[0][0]);

            //The draw side takes the queue at its first draw call of a frame
            dl.LaserLightingDraw();
            Assert.Equal(a, Assert.Single(dl.enemyDrawInstructions[0][0]).index);
            Assert.Equal(b, Assert.Single(dl.enemyDrawInstructions[0][1]).index);

            DrawInstruction moved = Creep(1);
            moved.index = a;
            // Moves a into bucket 1 and removes b; the change for b and the second removal arrive
            // after b was already removed.
            dl.AddChangeInstruction(moved);
            dl.RemoveInstruction(b);
            DrawInstruction stale = Creep(2);
            stale.index = b;
            dl.AddChangeInstruction(stale);
            dl.RemoveInstruction(b);
            dl.LaserLightingDraw();
            Assert.Empty(dl.enemyDrawInstructions[0][0]);
            // The late change for b never creates an entry in bucket 2, and bucket 0 is empty
            // since a moved out.
            Assert.Empty(dl.enemyDrawInstructions[0][2]);
            Assert.Equal(a, Assert.Single(dl.enemyDrawInstructions[0][1]).index);

            //b is free once, then new indices follow
            int deathOfAJetpig = MainGameComponent.AnimIndex_CreepDeath + MainGameComponent.AnimIndex_CreepDeathSize;
            // The freed b comes back for the next add, and the following add gets a fresh index.
            Assert.Equal(b, dl.AddInstruction(Creep(deathOfAJetpig)));
            int c = dl.AddInstruction(Creep(0));
            Assert.NotEqual(a, c);
            Assert.NotEqual(b, c);
            dl.LaserLightingDraw();
            int deathSlot = MainGameComponent.AnimIndex_CreepRunSize + 1;
            // That model index lands in row 1 at slot AnimIndex_CreepRunSize + 1, and
            // enemyDrawIndices records the model index for that slot.
            Assert.Equal(b, Assert.Single(dl.enemyDrawInstructions[1][deathSlot]).index);
            Assert.Equal(deathOfAJetpig, dl.enemyDrawIndices[1][deathSlot]);
        }
    }
}
