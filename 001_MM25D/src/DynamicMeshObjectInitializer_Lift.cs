/*
 * Prepares a lift's MeshObject as solid stage geometry. Its body joins the StageBlock group and
 * receives a StageBlock EntityTag owned by the mesh object, but only when no tag is set yet. It
 * hooks no events, and Remove does nothing.
 */
#region Using Clauses

using System;
using BEPUphysics.UpdateableSystems;
using BEPUphysics.Entities;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionTests;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using MM25DContentLibBase;

#endregion

namespace MM25D
{
    #region DynamicMeshObjectInitializer_Lift

    /// <summary>
    /// DynamicMeshObjectInitializer_Lift
    /// </summary>
    public class DynamicMeshObjectInitializer_Lift : DynamicMeshObjectInitializerBase
    {

        #region Members

        Entity _body;
        private MeshObject _meshobject;
        #endregion

        #region Methods

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="meshObject">MeshObject</param>
        public override void Initialize(MeshObject meshObject)
        {
            _body = meshObject.Body;
            _meshobject = meshObject;
            EntityTag tag;
            tag = new EntityTag();
            // Set unconditionally, even when the tag below is skipped.
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlock;
            tag.Owner = meshObject;
            tag.Type = EntityTag.EntityType.StageBlock;
            // An existing Tag is kept, so a tag assigned earlier takes precedence over the
            // StageBlock tag.
            if(meshObject.Body.Tag==null)
            meshObject.Body.Tag = tag;

        }

        public override void Remove()
        {

        }
        #endregion
    }


    #endregion
}
