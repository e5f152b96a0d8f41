/*
 * Tags a tornado platform's mesh body for collision handling: the body joins the Bubble group and
 * carries an EntityTag owned by the mesh object, typed BigBubble, with TornadoPlatform as its
 * extra type. Remove does nothing.
 */
using System;
using MM25DContentLibBase;
using BEPUphysics.MathExtensions;
using BEPUphysics.Entities;
using BEPUphysics;

namespace MM25D
{
    public class DynamicMeshObjectInitializer_TornadoPlatform : DynamicMeshObjectInitializerBase
    {
        Entity _body;
        public override void Initialize(MeshObject meshObject)
        {
            _body = meshObject.Body;
            EntityTag et = new EntityTag();
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Bubble;
            et.Owner = meshObject;
            et.Type = EntityTag.EntityType.BigBubble;
            et.extra = EntityTag.EntityType.TornadoPlatform;
            meshObject.Body.Tag = et;
        }

        public override void Remove()
        {
        }
    }
}
