/*
 * Drives an elevator platform that, after activation and a start delay, rises toward FinalPos.Y,
 * slows near the top and snaps to it. It also slides sideways while a ProtoMan robot stands off
 * centre on it. Activate locks the camera to the mesh, HandleMotion follows the mesh during the
 * climb and releases the camera on arrival, and Deactivate and Remove hand the camera back to the
 * player. Init creates two button sprites, and Update and HandleMotion keep them beside the body,
 * along X normally or along Z when the first player's robot faces DEPTH. Init must run before
 * Update, Deactivate or Remove, since those use the buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework.Graphics;
using MM25DContentLibBase;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;

namespace MM25D
{
    /// <summary>
    /// Dynamic Mesh Object controller for an elevator platform.
    /// Rises towards its final position, then moves sideways while a player
    /// stands on one of its buttons.
    /// </summary>
    public class DynamicMeshObjectController_Elevator : DynamicMeshObjectControllerBase
    {
        Entity _body;

        /// <summary>
        /// Kept for its Animations list, whose entries with "002" or "003" in the texture name are
        /// played as the left and right button presses.
        /// </summary>
        DynamicMeshObject din;

        DynamicMeshControllerParameters_ConstMove _param;

        /// <summary>
        /// Milliseconds accumulated while active; it stops growing once it passes Delay * 1000,
        /// which is enough for the start-delay test.
        /// </summary>
        float _elapsed;

        /// <summary>
        /// Sprite shown beside the platform; its frame turns to 1 while a player presses toward
        /// that side.
        /// </summary>
        SpriteObject buttonLeft;

        SpriteObject buttonRight;
        

        public override void Activate()
        {
            ad = true;

            // Makes HandleMotion move the camera with the mesh while the platform is below
            // FinalPos.Y.
            MM25DGame.Instance.Camera.Mode = CameraMode.LOCK_MESH;
        }

        public override void Deactivate()
        {
            MM25DGame.Instance.Camera.Mode = CameraMode.PLAYER;

            ad = false;

            // Deactivate removes the button sprites, so it needs Init to have created them.
            buttonLeft.Remove();

            buttonRight.Remove();
        }

        public override void Update(GameTime gt)
        {
            base.Update(gt);

            // Runs whether or not the platform is active, so the buttons track the body even
            // before Activate; in DEPTH the buttons rotate and sit 30 units to either side along Z
            // instead of X.
            if (MM25DGame.Instance.Players.Count > 0 && MM25DGame.Instance.Players[0].Robot != null && MM25DGame.Instance.Players[0].Robot.GetOrientation() == Orientation.DEPTH)
            {
                buttonLeft.RotateZ = true;

                buttonRight.RotateZ = true;

                buttonLeft.Body.Position = _body.Position + new Vector3(-5, 19, -30);

                buttonRight.Body.Position = _body.Position + new Vector3(-5, 19, 30);
            }
            else
            {
                buttonLeft.RotateZ = false;

                buttonRight.RotateZ = false;

                buttonLeft.Body.Position = _body.Position + new Vector3(-30, 19, 5);

                buttonRight.Body.Position = _body.Position + new Vector3(30, 19, 5);
            }

            if (ad)
            {
                HandleMotion(gt.ElapsedGameTime.Milliseconds );
            }
        }

        public override void Init(DynamicMeshControllerParametersBase param, DynamicMeshObject din)
        {
            this.din = din;

            foreach (MeshObjectAnimation mes in din.Animations)
            {
                // Pausing every animation here keeps the button animations still until
                // HandleMotion plays them on a press.
                mes.CurrentState = MeshObjectAnimation.State.Paused;
            }
           
            _body = din.Body;

            _param = (DynamicMeshControllerParameters_ConstMove)param;

            _param.Direction.Normalize();

            // Both buttons start at the body's position as 10-unit boxes and are moved to their
            // side offsets at the end of Init.
            buttonLeft = new SpriteObject(new Box(din.Body.Position, 10, 10, 10));

            buttonRight = new SpriteObject(new Box(din.Body.Position, 10, 10, 10));

            buttonLeft.AnimationSet = Globals.AnimationSets["TornadoElevator"];

            buttonRight.AnimationSet = Globals.AnimationSets["TornadoElevator"];

            buttonLeft.TextureResizeFactor = 0.3f;

            buttonRight.TextureResizeFactor = 0.3f;

            buttonLeft.CurrentSet = 0;

            buttonRight.CurrentSet = 0;

            buttonRight.setAnimationSequence("Button", false, 0, 0.0f, -1, true);

            buttonLeft.setAnimationSequence("Button", false, 0, 0.0f, -1, true);

            buttonLeft.Animate = false;

            buttonRight.Animate = false;

            buttonLeft.Body.Position = _body.Position + new Vector3(-30, 19, 5);

            buttonRight.Body.Position = _body.Position + new Vector3(30, 19, 5);

        }

        /// <summary>
        /// Runs in a fixed order each frame: advance the delay timer, move the camera, place the
        /// buttons, handle the vertical climb, read button presses from supported players, stop or
        /// play the button animations, then cancel sideways motion toward a nearby ElevatorStop.
        /// </summary>
        void HandleMotion(float dt)
        {
            if (!ad)
                return;

            if (ad && _elapsed <= _param.Delay * 1000)
            {
                // dt is in whole milliseconds, so Delay is in seconds: with Delay 2, the climb can
                // start once about 2000 ms have been added.
                _elapsed += dt;
            }

            // The camera follows only while the body is below FinalPos.Y; arrival at the top also
            // switches the mode back to PLAYER further down.
            if (MM25DGame.Instance.Camera.Mode == CameraMode.LOCK_MESH && _body.Position.Y < _param.FinalPos.Y)
            {
                MM25DGame.Instance.Camera.UpdateMeshPosition(_body.Position, MM25DGame.Instance.gt);

                MM25DGame.Instance.Camera.UpdateView();
            }

            // Orientation is read with the same guard as the check in Update.
            bool depth = MM25DGame.Instance.Players.Count > 0 && MM25DGame.Instance.Players[0].Robot != null && MM25DGame.Instance.Players[0].Robot.GetOrientation() == Orientation.DEPTH;

            if (depth)
            {
                buttonLeft.Body.Position = _body.Position + new Vector3(-5, 19, -30);

                buttonRight.Body.Position = _body.Position + new Vector3(-5, 19, 30);

                buttonLeft.RotateZ = true;

                buttonRight.RotateZ = true;
            }
            else
            {
                buttonLeft.Body.Position = _body.Position + new Vector3(-30, 19, 5);

                buttonRight.Body.Position = _body.Position + new Vector3(30, 19, 5);
            }

            // Scaling by Direction puts both heights in the same signed frame; with Direction
            // (0,1,0) and FinalPos.Y 200, v2.Y is 200 and the slow-down zone starts at 190.
            Vector3 v1 = _body.Position * _param.Direction;
            Vector3 v2 = _param.FinalPos * _param.Direction;

            // Inside the top 10 units while still moving, velocity decays by 1% per frame, the
            // trigger fires, and the platform keeps an upward speed of at least 1 until v1.Y
            // reaches v2.Y.
            if (v1.Y >= v2.Y - 10 && _body.LinearVelocity != Vector3.Zero)
            {
                _body.LinearVelocity *= 0.99f;

                // The trigger is only activated when a Trigger name is set.
                if (_param.Trigger != null && !_param.Trigger.Equals(""))
                {

                    foreach (GameComponent c in MM25DGame.Instance.Components)
                    {
                        if (c is IActivatable)
                        {
                            IActivatable ac = c as IActivatable;


                            if (ac.UniqueName.Equals(_param.Trigger))
                                ac.DoActivate(this);
                        }
                    }
                }

                    if (_body.LinearVelocity.Y < 1 && v1.Y < v2.Y)
                        _body.LinearVelocity = Vector3.Up * 1;

                    if (v1.Y >= v2.Y)
                    {
                        // On arrival the Y velocity is zeroed while sideways motion is kept, and Y
                        // is set to v2.Y so the platform rests exactly at the target height.
                        _body.LinearVelocity *= new Vector3(1, 0, 1);

                        _body.Position = new Vector3(_body.Position.X, v2.Y, _body.Position.Z);

                        MM25DGame.Instance.Camera.Mode = CameraMode.PLAYER;
                    }
            }
            else if (_elapsed >= _param.Delay * 1000 && v1.Y < v2.Y - 10)
                _body.LinearVelocity = new Vector3(_body.LinearVelocity.X * 0.99f, _param.Direction.Y * _param.Speed * Globals.speedPlayer, _body.LinearVelocity.Z  * 0.99f);

            //v store if either button is pressed.
            bool isButtonLeftPressed = false;

            bool isButtonRightPressed = false;

            //v The animation frames of the button sprites.
            buttonLeft.currentFrame = 0;

            buttonRight.currentFrame = 0;

            //v Check for players hitting buttons
            foreach (Player p in MM25DGame.Instance.Players)
            {
                // Only ProtoMan robots press buttons; any other robot type standing on the
                // platform is ignored.
                if (p.Robot is ProtoMan)
                {
                    var m = p.Robot as ProtoMan;

                    // A player counts as standing on this platform when the entity supporting its
                    // body carries an EntityTag with the same Owner as this body's tag.
                    if (m.NewBody.IsSupported && m.NewBody.SupportFinder.SupportData != null && m.NewBody.SupportFinder.SupportData.Value.Entity != null &&
                        (m.NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Owner == (_body.Tag as EntityTag).Owner)
                    {
                        //v Approximation of movement on the X axis regardless of Orientation
                        float delta;

                        // delta is the platform's centre minus the player's position on the
                        // sideways axis, so a positive value means the player stands toward the
                        // negative side.
                        if (m.GetOrientation() == Orientation.DEPTH)
                            delta = (new Vector3(0,0,_body.Position.Z) - new Vector3(0, 0, m.NewBody.Body.Position.Z)).Z;
                        else
                            delta = (new Vector3(_body.Position.X, 0, 0) - new Vector3(m.NewBody.Body.Position.X, 0, 0)).X;

                        //v If the player is supported by this platform, we're going to move it in the direction of the button they're pressing, at the platform's speed.
                        //v (Provided it's not already moving. This avoids an edge case that looks a little odd where the platform pushes the player while the player pushes the platform)
                        if (delta > 20 || delta > 19 && (_body.LinearVelocity.X != 0 || _body.LinearVelocity.Z != 0))
                        {
                            // A left press needs the player more than 20 units to the negative
                            // side, or more than 19 while the platform already moves sideways; for
                            // example, platform X 100 and player X 79 give delta 21, and the
                            // platform heads toward negative X at Speed * speedPlayer.
                            isButtonLeftPressed = true;

                            if (m.GetOrientation() == Orientation.DEPTH)
                                _body.LinearVelocity = new Vector3(0, _body.LinearVelocity.Y, -_param.Speed * Globals.speedPlayer);
                            else
                                _body.LinearVelocity = new Vector3(-_param.Speed * Globals.speedPlayer, _body.LinearVelocity.Y, 0);

                            //Set the button frame
                            buttonLeft.currentFrame = 1;

                            //v Make the button make a noise.
                            foreach (MeshObjectAnimation a in din.Animations)
                            {
                                if (depth)
                                {
                                    // The sound starts only when the animation is not already
                                    // playing, so holding the press plays it once rather than
                                    // every frame; the same texture is chosen in both
                                    // orientations.
                                    if (a.TextureName != null && a.TextureName.Contains("002"))
                                    {
                                        if (!a.IsPlaying())
                                            AudioPlayer.PlayNonLoopedSfx("elevator_button");

                                        a.Play();
                                    }
                                }
                                else
                                {
                                    if (a.TextureName != null && a.TextureName.Contains("002"))
                                    {
                                        if (!a.IsPlaying())
                                            AudioPlayer.PlayNonLoopedSfx("elevator_button");

                                        a.Play();
                                    }
                                }
                            }
                        }

                        // Mirror of the left check: delta below -20, or below -19 while moving
                        // sideways, moves the platform toward positive X, or positive Z in DEPTH.
                        if (delta < -20 || delta < -19 && (_body.LinearVelocity.X != 0 || _body.LinearVelocity.Z != 0))
                        {
                            isButtonRightPressed = true;

                            if (m.GetOrientation() == Orientation.DEPTH)
                                _body.LinearVelocity = new Vector3(0, _body.LinearVelocity.Y, _param.Speed * Globals.speedPlayer);
                            else
                                _body.LinearVelocity = new Vector3(_param.Speed * Globals.speedPlayer, _body.LinearVelocity.Y, 0);

                            //v Set the button frame
                            buttonRight.currentFrame = 1;

                            //v Make the button make a noise.
                            foreach (MeshObjectAnimation a in din.Animations)
                            {
                                if (depth)
                                {
                                    if (a.TextureName != null && a.TextureName.Contains("003"))
                                    {
                                        if (!a.IsPlaying())
                                            AudioPlayer.PlayNonLoopedSfx("elevator_button");

                                        a.Play();
                                    }
                                }
                                else
                                {
                                    if (a.TextureName != null && a.TextureName.Contains("003"))
                                    {
                                        if (!a.IsPlaying())
                                            AudioPlayer.PlayNonLoopedSfx("elevator_button");

                                        a.Play();
                                    }
                                }
                            }   
                        }

                        //v This is a little bit of a workaround to ensure that the platform does not immediately cancel all movement.
                        if (isButtonLeftPressed && isButtonRightPressed)
                            _body.LinearVelocity *= Vector3.Up;
                    }
                }
            }

            //v Stop animations that had to be playing but don't anymore
            foreach (MeshObjectAnimation a in din.Animations)
            {
                // Stopping an unpressed button's animation lets the press sound play again on the
                // next press.
                if (a.TextureName != null && a.TextureName.Contains("002") && !isButtonLeftPressed)
                {
                    a.Stop();
                }
                if (a.TextureName != null && a.TextureName.Contains("003") && !isButtonRightPressed)
                {
                    a.Stop();
                }
            }

            // The rays run 41 units from the body centre along the two sideways directions, -Z and
            // +Z in DEPTH or right and left otherwise.
            Ray rightRay;

            Ray leftRay;

            if (depth)
            {
                rightRay = new Ray(_body.Position, -Vector3.UnitZ);

                leftRay = new Ray(_body.Position, Vector3.UnitZ);
            }
            else
            {
                rightRay = new Ray(_body.Position, Vector3.Right);
                
                leftRay = new Ray(_body.Position, Vector3.Left);
            }

                     

            List<RayCastResult> rightResults = new List<RayCastResult>();

            List<RayCastResult> leftResults = new List<RayCastResult>();

            _body.Space.RayCast(rightRay, 41, rightResults);

            _body.Space.RayCast(leftRay, 41, leftResults);

            foreach (RayCastResult result in rightResults)
            {
                // A hit in the ElevatorStop group zeroes only the sideways velocity that points
                // toward it, so the platform can still be sent back the other way; for example,
                // moving at +X with a stop 30 units to the right sets X velocity to 0.
                if (result.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.ElevatorStop)
                {
                    if (depth)
                    {
                        if (_body.LinearVelocity.Z < 0)
                            _body.LinearVelocity *= new Vector3(1, 1, 0);
                    }
                    else
                    {
                        if (_body.LinearVelocity.X > 0)
                            _body.LinearVelocity *= new Vector3(0, 1, 1);
                    }
                }
            }

            foreach (RayCastResult result in leftResults)
            {
                if (result.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.ElevatorStop)
                {
                    if (depth)
                    {
                        if (_body.LinearVelocity.Z > 0)
                            _body.LinearVelocity *= new Vector3(1, 1, 0);
                    }
                    else
                    {
                        if (_body.LinearVelocity.X < 0)
                            _body.LinearVelocity *= new Vector3(0, 1, 1);
                    }
                }
            }
        }


        public override void Remove()
        {
            // Deactivate runs first so the camera returns to the player and the button sprites are
            // removed before this controller leaves the component list.
            Deactivate();
            MM25DGame.Instance.Components.Remove(this);
        }


    }
}
