/*
 * Builds a raft as a chain of kinematic box blocks, one per part in the RaftParameters given to
 * Init, each placed along Alignment at Spacing steps from FirstMeshPosition. Init also holds each
 * block on a plane with a world-anchored PointOnPlaneJoint and registers the bodies, the joints
 * and the raft itself with the game. Every frame, Update clears rotation, pins each block's fixed
 * coordinate and keeps each follower 10 units behind the block before it. Once DoActivate has run,
 * Update also drives the blocks at Parameters.Speed, holds player one's ProtoMan on a block it
 * stands on, and stops block 0 against stage blocks. Init must run before Update, since Update
 * reads Parameters; Remove undoes what Init registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using static MM25D.CollisionDefinitions;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using BEPUphysics.CollisionTests;
using BEPUphysics.MathExtensions;
using System.Linq;
namespace MM25D
{
    public class Raft : GameComponent, ISpawnable, IActivatable
    {
        /// <summary>
        /// Assigned only in Init through an "as" cast, so a parameter object of another type leaves
        /// it null and Init throws on the next line.
        /// </summary>
        public MM25DContentLibBase.RaftParameters Parameters;
        /// <summary>
        /// Gates the velocity and rider handling in Update; DoActivate sets it, DoDeactivate and
        /// Remove clear it.
        /// </summary>
        bool active = false;
        bool disposed = false;
        
        public string UniqueName { get { return Parameters.UniqueName; } }
        List<MeshObject> _blocks = new List<MeshObject>();
        
        public List<MeshObject> Blocks
        {
            get { return _blocks; }
            set { _blocks = value; }
        }
        List<Box> _boxes = new List<Box>();
        /// <summary>
        /// Holds every joint Init creates so that Remove can take each one out of the physics
        /// system again.
        /// </summary>
        ArrayList pointonplanejoints = new ArrayList();

        
        public Raft()
            : base(MM25DGame.Instance)
        {
            
        }        
        #region IActivatable Members

        public bool IsActive()
        {
            return active;
        }

        /// <summary>
        /// Marks the raft active so Update begins driving it, and turns gravity off on every block.
        /// </summary>
        public void DoActivate(object sender)
        {
            active = true; 
            for (int i = 0; i < _blocks.Count; i++)
            {
                _blocks[i].Body.IsAffectedByGravity = false;
            }
            if(Parameters.StaticBeforeStart)
            {
                for (int i = 0; i < _blocks.Count; i++)
                {
                    _blocks[i].Body.IsAffectedByGravity = false;
                }
            }
        }

        public void DoDeactivate(object sender)
        {
            active = false;
        }

        #endregion
        #region ISpawnable Members


        public void Init(MM25DContentLibBase.SpawnableParametersBase param)
        {
            Parameters = param as MM25DContentLibBase.RaftParameters;
            Vector3[] pos = new Vector3[Parameters.PartsCount];
            for (int i = 0; i < Parameters.PartsCount; i++)
            {
                Stage.ModelInfo obj = new Stage.ModelInfo();
                obj.Name = Parameters.Name;
                obj.Model = MM25DGame.Instance.Content.Load<Model>("Content/Models/SingleModels/"+Parameters.ModelName);
                ModelMesh mesh = obj.Model.Meshes[0];
                BoundingBox box = (BoundingBox)mesh.Tag;
                // Example: FirstMeshPosition (0,0,0), Alignment (0,0,-1) and Spacing 10 give block
                // 2 the position (0,0,-20).
                pos[i] = Parameters.FirstMeshPosition + Parameters.Alignment * Parameters.Spacing * i;
                // The box takes the size of the mesh's bounding box stored in its Tag; the mass of
                // 200 is given up by BecomeKinematic, so contacts do not push the blocks.
                Vector3 l = box.Max - box.Min;
                MeshObject meshObj = new MeshObject(mesh, new Box(pos[i],l.X,l.Y, l.Z,200), null);
                meshObj.Body.BecomeKinematic();
                EntityTag tag = new EntityTag();
                tag.Owner = this;
                tag.Type = EntityTag.EntityType.Raft;
                meshObj.Body.CollisionInformation.CollisionRules.Group = CollisionGroups.Raft;
                meshObj.Body.Tag = tag;
                // A null first entity anchors the joint to the world; normal UnitX holds X at
                // pos[i], while with DisableZAxis the Forward normal holds Z instead.
                PointOnPlaneJoint j;
                if(!Parameters.DisableZAxis)
                    j = new PointOnPlaneJoint(null, meshObj.Body, meshObj.Body.Position, Vector3.UnitX, pos[i]);
                else
                    j = new PointOnPlaneJoint(null, meshObj.Body, meshObj.Body.Position, Vector3.Forward, pos[i]);
                MM25DGame.Instance.PhysicsSystem.Add(meshObj.Body);
                MM25DGame.Instance.PhysicsSystem.Add(j);
                pointonplanejoints.Add(j);
                _blocks.Add(meshObj);
            }
            // Registering the raft as a component is what makes the game call Update on it every
            // frame.
            MM25DGame.Instance.Components.Add(this);
        }
        /// <summary>
        /// Takes out bodies and joints and unregisters the raft, so IsRemoved then reports true;
        /// the two lists still hold the disposed objects.
        /// </summary>
        public void Remove()
        {
            
            foreach (MeshObject block in _blocks)
            {
                MM25DGame.Instance.PhysicsSystem.Remove(block.Body);
                block.Dispose();
            }
            foreach (PointOnPlaneJoint j in pointonplanejoints)
            {
                MM25DGame.Instance.PhysicsSystem.Remove(j);
            }
            MM25DGame.Instance.Components.Remove(this);
            active = false;
        }
        #endregion
         
        public override void Update(GameTime gameTime)
        {
            for (int i = 0; i < _blocks.Count; i++)
            {
                // Rotation is reset every frame, so the blocks stay axis-aligned whatever the
                // contacts do.
                _blocks[i].Body.OrientationMatrix = Matrix3X3.Identity;
                Vector3 newPos = _blocks[i].Body.Position; 
                // Puts back the coordinate the joint fixes, copying it from the first block's
                // start position.
                if(Parameters.DisableZAxis)
                    newPos.Z = Parameters.FirstMeshPosition.Z;
                else
                    newPos.X = Parameters.FirstMeshPosition.X;
                // Block i reads block i-1, already moved earlier in this loop, so the chain trails
                // block 0 at 10 units regardless of Spacing; with DisableZAxis and block 0 at
                // X=100, block 1 goes to X=90 and block 2 to X=80.
                if ( i > 0)
                {
                    if(Parameters.DisableZAxis)
                        newPos.X = Blocks[i - 1].Body.Position.X - 10;
                    else
                        newPos.Z = Blocks[i - 1].Body.Position.Z - 10;
                    _blocks[i].Body.Position = newPos;
                }
                if (active)
                {
                    // Adds this frame's gravity velocity, scaled by Globals.speedPlayer, even
                    // though the blocks are kinematic.
                    _blocks[i].Body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    
                    // When player one's ProtoMan is supported by this block and is not sliding,
                    // its body is placed at the block's top plus 7.4 units in Y, so it rides
                    // along.
                    if (MM25DGame.Instance.Players[0].Robot != null && (MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.SupportFinder.supports.Count > 0)
                    {
                        foreach (var support in (MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.SupportFinder.Supports)
                        {
                            //if megaman is on the supportfinders list, but not sliding (alos known as 'background noise' in the support finder)
                            if ((MM25DGame.Instance.Players[0].Robot as ProtoMan).State != EnemyStates.Sliding && support.Entity.Equals(_blocks[i].Body))
                            {
                                (MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.Position = new Vector3((MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.Position.X, (_blocks[i].Body).Position.Y + _blocks[i].Body.HalfHeight + 7.4f, (MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.Position.Z);
                            }
                        }
                    }
                    // Only upward vertical speed is scaled by Globals.speedPlayer.
                    if (_blocks[i].Body.LinearVelocity.Y > 0)
                    {
                        _blocks[i].Body.LinearVelocity = new Vector3(_blocks[i].Body.LinearVelocity.X, (_blocks[i].Body.LinearVelocity.Y) * (Globals.speedPlayer), (_blocks[i].Body.LinearVelocity.Z));
                    }
                    _blocks[i].Body.LinearVelocity = new Vector3(_blocks[i].Body.LinearVelocity.X * (Globals.speedPlayer), _blocks[i].Body.LinearVelocity.Y, (_blocks[i].Body.LinearVelocity.X) * (Globals.speedPlayer));
                    // Sets the velocity to Parameters.Speed times Globals.speedPlayer plus the
                    // current vertical speed, which replaces the X and Z set just above.
                    _blocks[i].Body.LinearVelocity = Parameters.Speed * Globals.speedPlayer + new Vector3(0, _blocks[i].Body.LinearVelocity.Y, 0);
                    // Only block 0's first collision pair is checked; when either side is a
                    // StageBlock, block 0 loses its horizontal speed and, because each follower is
                    // placed from the block before it, the whole chain stops.
                    if (_blocks[0].Body.CollisionInformation.Pairs.Count > 0 && (_blocks[0].Body.CollisionInformation.Pairs[0].EntityA.CollisionInformation.CollisionRules.Group == CollisionGroups.StageBlock || _blocks[0].Body.CollisionInformation.Pairs[0].EntityB.CollisionInformation.CollisionRules.Group == CollisionGroups.StageBlock))
                    {
                       _blocks[0].Body.LinearVelocity = new Vector3(0, _blocks[0].Body.LinearVelocity.Y, 0);
                    }
                }

            }
            base.Update(gameTime);
        }
        public bool IsRemoved()
        {
            // Returns true once the component is no longer registered with the game.
            return !Game.Components.Contains(this);
        }

        
    }
}
