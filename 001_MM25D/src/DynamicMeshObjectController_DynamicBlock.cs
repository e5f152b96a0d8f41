/*
 * Init stores the DynamicMeshObject's entity body and its parameters. Activate, Deactivate and
 * HandleMotion have empty bodies, and Remove takes this controller out of the game's component
 * collection.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities;
using MM25DContentLibBase;

namespace MM25D
{
    public class DynamicMeshObjectController_DynamicBlock : DynamicMeshObjectControllerBase
    {
        private Entity _body;
        private DynamicMeshControllerParameters_DynamicBlock _param;

        public DynamicMeshObjectController_DynamicBlock()
        {
        }

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }

        public override void Init(DynamicMeshControllerParametersBase param, DynamicMeshObject din)
        {
            _body = din.Body;
            // The cast throws InvalidCastException when the parameters are of any other type.
            _param = (DynamicMeshControllerParameters_DynamicBlock)param;
        }

        private void HandleMotion(float dt)
        {
        }

        public override void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
        }
    }
}
