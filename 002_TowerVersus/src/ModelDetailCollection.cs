/*
 * Holds a flat array of model instances split into zones of consecutive slots. Each zone is filled
 * from one template, and its clones start their animation at staggered times. GetInstance picks a
 * random slot within a zone. Update advances the models the draw list uses plus a fixed range of
 * zones, then moves each zone's current pointer toward the slot with the lowest clip time.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace TowerVersus
{
    public class ModelDetailCollection
    {
        public ModelDetails[] models { get; private set; }
        public List<AllocateZone> Zones { get; private set; }
        public Random RandomGen { get; private set; }

        public ModelDetailCollection(int cap, Random r) {
            models = new ModelDetails[cap];
            Zones = new List<AllocateZone>(25);
            RandomGen = r;
        }
        /// <summary>
        /// The template itself fills startIndex, and clone k is advanced by k/cap of the clip. For
        /// example, a 1000 ms clip with cap 4 puts the clones at 250, 500 and 750 ms. Zones are
        /// numbered in the order of these calls.
        /// </summary>
        public void AllocateDetails(ModelDetails template, int startIndex, int cap) {
            float full;
            if (template.UseAnimation) {
                full = (float)(template.CurrentClip.Duration.TotalMilliseconds);
            } else {
                full = 0;
            }
            List<float> fractions = new List<float>(cap-1);
            int c;
            for (c = 1; c < cap; c++) {
                fractions.Add(full * ((float)c / (float)cap));
            }
            for (int i = startIndex; i < startIndex + cap; i++) {
                if (i == startIndex) {
                    models[i] = template;
                } else {
                    models[i] = template.Clone();
                    if (template.UseAnimation) {
                        models[i].AnimationPlayer.Update(new TimeSpan(0, 0, 0, 0, (int)(full * ((float)(i - startIndex) / (float)cap))), true, template.transformationMatrix);
                    }
                }
            }
            Zones.Add(new AllocateZone(startIndex, cap));
        }
        public int GetInstance(int zoneId) {
            // Random.Next(cap) returns a value from 0 to cap-1, so the result stays inside the
            // zone.
            return RandomGen.Next(Zones[zoneId].cap) + Zones[zoneId].index;
        }
        public void Update(GameTime gametime, TowerVersus.DrawThread.DrawList dl) {
            for (int i = 0; i < 4; i++) {
                for (int j = 0; j < dl.enemyDrawInstructions[i].Length; j++) {
                    // Entry 0 of each list is updated every frame, other entries only when they
                    // have instructions. Empty model slots are skipped.
                    if (j == 0 || dl.enemyDrawInstructions[i][j].Count > 0) {
                        if(models[dl.enemyDrawIndices[i][j]] != null) {
                            models[dl.enemyDrawIndices[i][j]].Update(gametime, Trunk.Inst.View, Trunk.Inst.Projection, Trunk.Inst.ViewMatChanged, Trunk.Inst.ProjMatChanged);
                        }
                    }
                }
            }
            // Updates every slot from the first of zone 4 through the last of zone 8, so at least
            // nine zones must exist and that range must hold no null slots.
            for (int i = Zones[4].index; i < Zones[8].index + Zones[8].cap; i++) {
                models[i].Update(gametime, Trunk.Inst.View, Trunk.Inst.Projection, Trunk.Inst.ViewMatChanged, Trunk.Inst.ProjMatChanged);
            }
            for (int i = 0; i < Zones.Count; i++) {
                if (Zones[i].cap > 1) {
                    int currentOffset = Zones[i].currentIndex - Zones[i].index;
                    // This is the previous slot in the zone's ring; for offset 0 and cap 4 it is
                    // offset 3. If the current clip time is later than the previous slot's, the
                    // pointer steps back one slot per update and settles where the times wrap. For
                    // example, times 100, 350, 600 and 850 with the pointer at slot 2 move it to
                    // slot 1, then to slot 0, where it stops because slot 3 is later.
                    int index = Zones[i].index + ((currentOffset + Zones[i].cap - 1) % (Zones[i].cap));
                    if (models[Zones[i].currentIndex].AnimationPlayer.CurrentTime.CompareTo(models[index].AnimationPlayer.CurrentTime) > 0) {
                        Zones[i].SetCurrent(index);
                    }
                }
            }
        }
    }
}
