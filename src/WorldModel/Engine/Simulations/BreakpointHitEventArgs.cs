/*
 * Event arguments carrying a list of simulation breakpoints.
 */
using System;
using System.Collections.Generic;

namespace WorldModel.Engine.Simulations
{
    public class BreakpointHitEventArgs : EventArgs
    {
        public List<Simulation.Breakpoint> Breakpoints { get; set; }
    }
}
