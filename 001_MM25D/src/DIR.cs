namespace MM25D
{
    /// <summary>
    /// The dir codes of ProtoMan.move: 0 none, 1 left, 2 right, 3 up, 4 down.
    /// </summary>
    public enum DIR
    {
        NONE, LEFT, RIGHT, UP, DOWN
    }
}
