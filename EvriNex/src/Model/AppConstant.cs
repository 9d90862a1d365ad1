/*
 * Declares three enumerations; members without an explicit value count up from the previous one,
 * so Complete is 3.
 */
namespace EvriNex.Model
{
    public enum WinMsgType
    {
        About,
        Infomation,
        Option,
        Passwords,
        Updater
    }

    public enum Progress
    {
        None = 0,
        Connecting = 1,
        Request,
        Complete
    }

    public enum PlayType
    {
        NONE = 0,
        TBO = 1,
        TBC
    }
}
