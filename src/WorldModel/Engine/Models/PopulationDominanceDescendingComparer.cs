/*
 * Orders populations by current-state dominance, highest first, so sorting with it puts the most
 * dominant population first; equal values compare as equal.
 */
using System.Collections.Generic;

namespace WorldModel.Engine.Models
{
    public class PopulationDominanceDescendingComparer : IComparer<Population>
    {
        public int Compare(Population x, Population y)
        {
            if(x.CurrentState.DominanceProperty == y.CurrentState.DominanceProperty)
            {
                return 0;
            }
            return x.CurrentState.DominanceProperty > y.CurrentState.DominanceProperty ? -1 : 1;
        }
    }
}
