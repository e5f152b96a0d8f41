// Stand-in for Nuclex.Input, written from the game's callers (see README).
namespace Nuclex.Input.Devices
{
    public interface IGamePad
    {
        /// <summary>The state taken by the last InputManager.Update.</summary>
        ExtendedGamePadState GetExtendedState();
    }
}
