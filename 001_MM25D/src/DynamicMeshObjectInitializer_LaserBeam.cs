/*
 * Marks a MeshObject's body as a laser beam. It puts the body in the StageBlock collision group
 * and attaches a LaserBeam EntityTag owned by the mesh object. It has no per-frame behaviour, and
 * Remove does nothing.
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
    #region DynamicMeshObjectInitializer_LaserBeam

    /// <summary>
    /// DynamicMeshObjectInitializer_LaserBeam
    /// </summary>
    public class DynamicMeshObjectInitializer_LaserBeam : DynamicMeshObjectInitializerBase
    {

        #region Members

        Entity _body;
        #endregion

        #region Methods

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="meshObject">MeshObject</param>
        public override void Initialize(MeshObject meshObject)
        {
            _body = meshObject.Body;
            // Uses the StageBlock group rather than a beam-specific one, so stage-block collision
            // rules apply to the beam.
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlock;
            EntityTag tag;
            tag = new EntityTag();
            tag.Owner = meshObject;
            // The beam controller's contact handler checks for this tag type to stop a growing
            // beam. Any Tag already on the body is replaced.
            tag.Type = EntityTag.EntityType.LaserBeam;
            meshObject.Body.Tag = tag;
        }

        public override void Remove()
        {

        }
        #endregion
    }
    #endregion
}
