/*
 * Named states a player can be in, numbered zero to four.
 */
namespace TReX
{
    public enum PLAYER_STATE
    {
        IDLE = 0,
        READY = 1,
        PLAY = 2,
        PAUSE = 3,
        SPLIT = 4
    }
}
