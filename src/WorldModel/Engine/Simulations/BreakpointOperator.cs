namespace WorldModel.Engine.Simulations
{
    /// <summary>
    /// Defines the possible comparison operators for breakpoints.
    /// </summary>
    public enum BreakpointOperator
    {
        /// <summary>
        /// None is 0, so a default breakpoint carries no comparison.
        /// </summary>
        None = 0,
        LessThan = 1,
        EqualTo = 2,
        GreaterThan = 3
    }
}
