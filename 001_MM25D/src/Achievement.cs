namespace MM25D
{
    /// <summary>
    /// Achievement indices named by the code that unlocks them.
    /// </summary>
    public enum Achievement
    {
        SnakeZeroHits = 6
    }
}
