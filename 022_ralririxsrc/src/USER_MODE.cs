namespace ralririx.src
{
    /// <summary>
    /// Specifies the modes of the entire program.
    /// No mode is selectable if none assigned or available
    /// </summary>
    public enum USER_MODE
    {
        /// <summary>
        /// OFFSET is zero, so a default USER_MODE value means OFFSET.
        /// </summary>
        OFFSET = 0, SELECTION = 1,
    }
}
