/*
 * Feeds players no input: Control returns an empty PlayerInput on each call, and Remove does
 * nothing.
 */
namespace MM25D
{
    public class BossEndAIControl : IControl
    {
        public void Remove()
        {
        }
        public PlayerInput Control(Microsoft.Xna.Framework.GameTime gt, Player pl)
        {
            return new PlayerInput();
        }
    }
}
