/*
 * Moves a dynamic mesh body at constant velocity along a normalized direction until its position
 * reaches a final point, then halts it and activates a named component. Init reads the body and
 * parameters, Update feeds each frame's elapsed milliseconds into the motion step once Activate
 * has been called, and Remove deactivates the controller and detaches it from the game's
 * components.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework.Graphics;
using MM25DContentLibBase;
using MM25D;

namespace MM25D
{
    /// <summary>
    /// Dynamic Mesh Object controller.
    /// Causes mesh to move at a certain constant speed towards a direction
    /// until it reaches its final position, then activates its trigger.
    /// </summary>
    public class DynamicMeshObjectController_ConstMove : DynamicMeshObjectControllerBase
    {
        Entity _body;

        DynamicMeshControllerParameters_ConstMove _param;

        float _elapsed;
        

        public override void Activate()
        {
            ad = true;
        }

        public override void Deactivate()
        {
            ad = false;
        }

        public override void Update(GameTime gt)
        {
            base.Update(gt);

            if (ad)
            {
                HandleMotion(gt.ElapsedGameTime.Milliseconds);
            }
        }

        public override void Init(DynamicMeshControllerParametersBase param, DynamicMeshObject din)
        {
            _body = din.Body;

            _param = (DynamicMeshControllerParameters_ConstMove)param;

            _param.Direction.Normalize();
        }

        /// <summary>
        /// Multiplying both positions by the direction makes the arrival test work on negative
        /// axes: with Direction (-1,0,0) and FinalPos.X -50, a body at X -60 gives 60 &gt;= 50 and
        /// counts as arrived, while axes with zero direction compare 0 &gt;= 0.
        /// </summary>
        void HandleMotion(float dt)
        {
            _elapsed += dt;
            Vector3 v1 = _body.Position * _param.Direction;
            Vector3 v2 = _param.FinalPos * _param.Direction;

            if (v1.X >= v2.X && v1.Y >= v2.Y && v1.Z >= v2.Z)
            {
                _body.LinearVelocity = Vector3.Zero;

                // This runs on every update after arrival, so the matching component is activated
                // again each frame while the controller stays active.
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
            }
            else
                _body.LinearVelocity = _param.Direction * _param.Speed * Globals.speedPlayer;
        }

        public override void Remove()
        {
            Deactivate();
            MM25DGame.Instance.Components.Remove(this);
        }


    }
}
