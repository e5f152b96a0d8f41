/*
 * Moves a platform body back and forth between its starting position and a configured end point.
 * Update passes each frame's milliseconds to HandleMotion, which interpolates along the current
 * leg and reverses direction at the end of it. Init must run first to capture the body, the start
 * point and the parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MM25DContentLibBase;
using BEPUphysics.MathExtensions;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class DynamicMeshObjectController_TornadoPlatform : DynamicMeshObjectControllerBase
    {

        Vector3 startpos;
        Entity _body;
        DynamicMeshControllerParameters_ConstMove _param;
        float _elapsed;

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }

        public override void Update(GameTime dt)
        {
            base.Update(dt);
            HandleMotion(dt.ElapsedGameTime.Milliseconds);

        }
        bool forward = true;
        public DynamicMeshObjectController_TornadoPlatform()
        {
        }

        public override void Init(DynamicMeshControllerParametersBase param, DynamicMeshObject din)
        {
            _body = din.Body;
            startpos = _body.Position;
            _param = (DynamicMeshControllerParameters_ConstMove)param;
            _param.Direction.Normalize();
        }

        void HandleMotion(float dt)
        {
            // Frame milliseconds are scaled by speedPlayer, so the platform speeds up or slows
            // down with it.
            _elapsed += (dt * Globals.speedPlayer);

            // Speed is seconds per leg: Speed 2 gives 2000 ms, so after 500 ms the ratio is 0.25.
            float ratio = _elapsed / (_param.Speed * 1000);//total de ms en recorrer una unidad

            // At the end of a leg the timer and ratio reset and the direction flips; the new leg
            // starts from the same endpoint, so the platform does not jump.
            if (ratio >= 1)
            {
                _elapsed = 0;
                forward = !forward;
                ratio = 0;
            }

            if (forward)
            {
                _body.Position = Vector3.Lerp(startpos, _param.FinalPos, ratio);
            }
            else
            {
                _body.Position = Vector3.Lerp(_param.FinalPos, startpos, ratio);
            }
        }

        public override void Remove()
        {
            // The body is removed from physics only if it is still registered.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_body))
                MM25DGame.Instance.PhysicsSystem.Remove(_body);
            MM25DGame.Instance.Components.Remove(this);
        }
    }
}
