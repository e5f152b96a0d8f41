// Stand-in for Nuclex.Input, written from the game's callers (see README).
namespace Nuclex.Input
{
    /// <summary>Player slots: One..Four are the XNA PlayerIndex values, then four more.</summary>
    public enum ExtendedPlayerIndex
    {
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight
    }
}
