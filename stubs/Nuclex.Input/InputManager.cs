// Stand-in for Nuclex.Input, written from the game's callers (see README).
using Nuclex.Input.Devices;

namespace Nuclex.Input
{
    /// <summary>Eight game pad slots over MonoGame's GamePad; states are snapshots taken by Update.</summary>
    public class InputManager
    {
        private readonly GamePadSlot[] _gamePads = new GamePadSlot[8];

        public InputManager()
        {
            for (int i = 0; i < _gamePads.Length; i++)
                _gamePads[i] = new GamePadSlot(i);
        }

        public IGamePad GetGamePad(ExtendedPlayerIndex playerIndex)
        {
            return _gamePads[(int)playerIndex];
        }

        public void Update()
        {
            foreach (GamePadSlot gamePad in _gamePads)
                gamePad.Update();
        }
    }
}
