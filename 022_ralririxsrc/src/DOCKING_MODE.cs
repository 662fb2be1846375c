namespace ralririx.src
{
    /// <summary>
    /// A type of useful constants that specify how the panel is docked with
    /// </summary>
    public enum DOCKING_MODE
    {
        /// <summary>
        /// The explicit numbers keep each value fixed if members are reordered.
        /// </summary>
        NONE = 0,
        LEFT = 1,
        OFFSET = 2,
        RIGHT = 3,
        BOTHCENTER = 4,
    }
}
