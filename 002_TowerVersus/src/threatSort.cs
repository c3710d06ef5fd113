/*
 * Orders ThreatRegion entries by threatTotal, so List.Sort puts the lowest totals first.
 */
using System;
using System.Collections.Generic;

namespace TowerVersus
{
    public class threatSort : IComparer<ThreatRegion>
    {
        public int Compare(ThreatRegion x, ThreatRegion y)
        {
            return x.threatTotal.CompareTo(y.threatTotal);
        }
    }
}
