// Stand-in for Nuclex.Input, written from the game's callers (see README).
using Microsoft.Xna.Framework.Input;

namespace Nuclex.Input.Devices
{
    /// <summary>One pad slot, read from MonoGame's GamePad of the same index.</summary>
    internal class GamePadSlot : IGamePad
    {
        private readonly int _index;
        private ExtendedGamePadState _state;

        public GamePadSlot(int index)
        {
            _index = index;
        }

        public ExtendedGamePadState GetExtendedState()
        {
            return _state;
        }

        public void Update()
        {
            _state = new ExtendedGamePadState(GamePad.GetState(_index));
        }
    }
}
