namespace ralririx.src
{
    /// <summary>
    /// A type of useful constants that specify the state of a glowing panel
    /// </summary>
    public enum GLOW_STATE
    {
        /// <summary>
        /// The explicit numbers keep each state's value fixed when reordering members.
        /// </summary>
        IDLE = 0,       // not entered
        ENTERED = 1,    // mouse is over it
        CHECKED = 2,    // it's checked
    }
}
