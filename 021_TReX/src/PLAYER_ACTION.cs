namespace TReX
{
    /// <summary>
    /// What a pedal button does; the names are the values of the settings playbackPedalControl1 to 10.
    /// </summary>
    public enum PLAYER_ACTION
    {
        nothing,
        volumedown,
        volumeup,
        playstop,
        slower,
        faster,
        rewind,
        backwards,
        playpause,
        forwards
    }
}
