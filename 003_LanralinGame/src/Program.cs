/*
 * Entry point: creates the Positron game, runs its loop, and disposes of it once Run returns.
 */
namespace Lanralin.Game
{
    public static class Program
    {
        public static void Main()
        {
            using (Positron game = new Positron())
            {
                game.Run();
            }
        }
    }
}
