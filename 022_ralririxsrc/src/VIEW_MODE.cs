namespace ralririx.src
{
    /// <summary>
    /// Specifies the modes of the Timeline view.
    /// Dependant on availability of data in other registers it may be needed to adapt such 
    /// constants at runtime.
    /// For example if a certain timeline view contains no patterns it's not possible to set a mode
    /// which is meant to offset by pattern. Even if there may be patterns in other timeline views.
    /// </summary>
    public enum VIEW_MODE
    {
        /// <summary>
        /// HORIZONTAL is zero, so a default VIEW_MODE is HORIZONTAL. The values run from 0 to 4
        /// without gaps.
        /// </summary>
        HORIZONTAL = 0,      // Traditional model of a scape: bottom(x,0) to (0,y)top. Last one plugged is always top
        VERTICAL_LAST_ON_TOP = 1,
        VERTICAL_LAST_ON_BOTTOM = 2,
        VERTICAL_SCALED_HEIGHT = 3,
        VERTICAL_SCALED_TIME = 4
    }
}
