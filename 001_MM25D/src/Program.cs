namespace MM25D
{
#if WINDOWS || LINUX
    /// <summary>
    /// The main class.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (MM25DGame game = new MM25DGame())
            {
                game.Run();
            }
        }
    }
#endif
}
