// Stand-in for Nuclex.Input, written from the game's callers (see README).
using Microsoft.Xna.Framework.Input;

namespace Nuclex.Input.Devices
{
    /// <summary>
    /// A snapshot of one pad: buttons in the order A, B, X, Y, LeftShoulder, RightShoulder, Back, Start,
    /// LeftStick, RightStick, BigButton; axes X/Y the left stick, RotationX/Y the right stick; Slider1/2 the
    /// triggers; Pov1 the D-pad in hundredths of a degree clockwise from up, -1 when centred.
    /// The default value is the state of an empty slot.
    /// </summary>
    public struct ExtendedGamePadState
    {
        private static readonly Buttons[] ButtonOrder =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.Back, Buttons.Start, Buttons.LeftStick, Buttons.RightStick, Buttons.BigButton
        };

        public readonly int ButtonCount;
        public readonly int PovCount;

        private readonly int _pressedButtons;
        private readonly float _x, _y, _rotationX, _rotationY, _slider1, _slider2;
        private readonly int _pov1PlusOne;

        internal ExtendedGamePadState(GamePadState state)
        {
            ButtonCount = state.IsConnected ? ButtonOrder.Length : 0;
            PovCount = state.IsConnected ? 1 : 0;
            _pressedButtons = 0;
            for (int i = 0; i < ButtonOrder.Length; i++)
                if (state.IsButtonDown(ButtonOrder[i]))
                    _pressedButtons |= 1 << i;
            _x = state.ThumbSticks.Left.X;
            _y = state.ThumbSticks.Left.Y;
            _rotationX = state.ThumbSticks.Right.X;
            _rotationY = state.ThumbSticks.Right.Y;
            _slider1 = state.Triggers.Left;
            _slider2 = state.Triggers.Right;
            _pov1PlusOne = PovFromDPad(state.DPad) + 1;
        }

        public int Pov1
        {
            get { return _pov1PlusOne - 1; }
        }

        public int Pov2
        {
            get { return -1; }
        }

        public ButtonState GetButton(int buttonIndex)
        {
            return buttonIndex >= 0 && buttonIndex < 32 && (_pressedButtons & (1 << buttonIndex)) != 0
                ? ButtonState.Pressed : ButtonState.Released;
        }

        public float GetAxis(ExtendedAxes axis)
        {
            switch (axis)
            {
                case ExtendedAxes.X: return _x;
                case ExtendedAxes.Y: return _y;
                case ExtendedAxes.RotationX: return _rotationX;
                case ExtendedAxes.RotationY: return _rotationY;
                default: return 0;
            }
        }

        public float GetSlider(ExtendedSliders slider)
        {
            switch (slider)
            {
                case ExtendedSliders.Slider1: return _slider1;
                case ExtendedSliders.Slider2: return _slider2;
                default: return 0;
            }
        }

        private static int PovFromDPad(GamePadDPad dPad)
        {
            int x = (dPad.Right == ButtonState.Pressed ? 1 : 0) - (dPad.Left == ButtonState.Pressed ? 1 : 0);
            int y = (dPad.Up == ButtonState.Pressed ? 1 : 0) - (dPad.Down == ButtonState.Pressed ? 1 : 0);
            if (x == 0 && y == 0)
                return -1;
            int degrees = (int)System.Math.Round(System.Math.Atan2(x, y) * 180 / System.Math.PI);
            return (degrees + 360) % 360 * 100;
        }
    }
}
