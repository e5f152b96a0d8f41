/*
 * Defines the contract for setup objects that give a MeshObject's physics body a role. Initialize
 * receives the mesh object, and Remove is the teardown hook. The base derives from BEPUphysics'
 * Updateable.
 */
#region Using Clauses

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
    #region DynamicMeshObjectInitializerBase

    /// <summary>
    /// DynamicMeshObjectInitializerBase
    /// </summary>
    public abstract class DynamicMeshObjectInitializerBase : Updateable
    {
        #region Methods

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="meshObject">MeshObject</param>
        public abstract void Initialize(MeshObject meshObject);

        /// <summary>
        /// Teardown hook; every implementation shown here is empty.
        /// </summary>
        public abstract void Remove();
        #endregion

    }

    #endregion
}
