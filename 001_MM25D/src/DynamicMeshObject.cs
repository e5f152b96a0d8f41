/*
 * Mesh object that also holds a controller, an initializer and a name. Removing it removes the
 * controller and the initializer first, then the base mesh object.
 */
using System.Collections.Generic;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class DynamicMeshObject : MeshObject, IActivatable
    {
        public DynamicMeshObjectControllerBase Controller = null;
        public DynamicMeshObjectInitializerBase Initializer = null;
        public string Name;

        public DynamicMeshObject( ModelMesh mesh, Box box, Stage s ) : base( mesh, box, s ){}

        /// <summary>
        /// Controller and Initializer must both be assigned before this runs, because both are
        /// called without a null check.
        /// </summary>
        public override void Remove()
        {
            Controller.Remove();
            Initializer.Remove();
            base.Remove();
        }

    }
}
