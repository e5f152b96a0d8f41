/*
 * Switches player 0 between horizontal and depth movement when a trigger activates it, optionally
 * teleporting the robot along the axis it leaves and flipping its controls. The constructor adds
 * the component to the game itself. Deactivation does nothing, so the change lasts until another
 * such trigger runs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;

namespace MM25D.StageObjects
{
    public class PlayersRotate : GameComponent, IActivatable
    {
        private float _timer;
        PlayerRotationParameters _params;

        public string UniqueName
        {
            get { return _params.Name; }
        }

        public PlayersRotate(PlayerRotationParameters parames)
            : base(MM25DGame.Instance)
        {
            this._params = parames;

            MM25DGame.Instance.Components.Add(this);
        }

        public void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
        }

        public void DoActivate(object sender)
        {
            _timer = Environment.TickCount;

            // float.MaxValue means no teleport. Otherwise the robot's Z (with DisableZAxis) or its
            // X is set to TeleportPos, and the other coordinates are kept.
            if (_params.TeleportPos != float.MaxValue)
            {
                Vector3 pos = MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position;

                if (_params.DisableZAxis)
                {
                    pos.Z = _params.TeleportPos;
                }
                else
                {
                    pos.X = _params.TeleportPos;
                }

                MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position = pos;
            }

            if (_params.DisableZAxis)
            {
                MM25DGame.Instance.Players[0].Robot.SetAxis(Orientation.HORIZONTAL);
            }
            else
            {
                MM25DGame.Instance.Players[0].Robot.SetAxis(Orientation.DEPTH);
            }

            // MirrorHz is toggled only when the inversion changes, that is, when inversion is
            // wanted but not yet on, or is on but no longer wanted; then the new setting is
            // stored.
            if (_params.InversedControls)
            {
                if (MM25DGame.Instance.Players[0].Robot.InvertMovement() == false)
                    MM25DGame.Instance.Players[0].Robot.Sprite.MirrorHz = !MM25DGame.Instance.Players[0].Robot.Sprite.MirrorHz;
            }
            else
            {
                if (MM25DGame.Instance.Players[0].Robot.InvertMovement() == true)
                    MM25DGame.Instance.Players[0].Robot.Sprite.MirrorHz = !MM25DGame.Instance.Players[0].Robot.Sprite.MirrorHz;
            }


            MM25DGame.Instance.Players[0].Robot.setInvertMovement(_params.InversedControls);

            // FullRotateZ is on only for a horizontal axis with inverted controls.
            if (_params.DisableZAxis && _params.InversedControls)
                MM25DGame.Instance.Players[0].Robot.Sprite.FullRotateZ = true;
            else
                MM25DGame.Instance.Players[0].Robot.Sprite.FullRotateZ = false;

        }

        public void DoDeactivate(object sender)
        {


        }


    }
}
