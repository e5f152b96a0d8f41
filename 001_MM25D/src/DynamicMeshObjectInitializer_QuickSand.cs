/*
 * Makes a mesh sink while a chosen player stands on it and rise with that player as they jump. It
 * runs every frame as a GameComponent. Initialize tags the body as QuickSand and registers the
 * component; Remove unregisters it. Each Update finds the tracked player's ProtoMan, clears the
 * block's velocity and holds the block against a rising player within 100 units below its start.
 * It then sets a downward velocity if the player is standing on this mesh. Update never returns
 * the block to its start; Reset does that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities;
using BEPUphysics.Collidables.MobileCollidables;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.CollisionTests;
using BEPUphysics.BroadPhaseEntries;

namespace MM25D
{
    /// <summary>
    /// Initializes a quicksand feature on a mesh that sinks while a player stands on it.
    /// </summary>
    public class DynamicMeshObjectInitializer_QuickSand : GameComponent
    {
        private MeshObject meshObject;
        Entity _body;
        ProtoMan robot;


        /// <summary>
        /// True follows player 0, false follows player 1.
        /// </summary>
        bool player1;
        /// <summary>
        /// Written by the support check at the end of Update and read at the start of the next one.
        /// </summary>
        bool onSand;
        float sinkingspeed = 5.0f;
        public DynamicMeshObjectInitializer_QuickSand(bool player1)
			: base(MM25DGame.Instance)
        {
            this.player1 = player1;
        }

        public void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
        }

        public void Initialize(MeshObject meshObject)
        {
            this.meshObject = meshObject;
            _body = meshObject.Body;
            // A zero inverse inertia tensor gives the body no rotational response. Update sets it
            // again every frame.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();

            EntityTag Entity = new EntityTag();
            Entity.Owner = meshObject;
            Entity.Type = EntityTag.EntityType.QuickSand;
            meshObject.Body.Tag = Entity;
                

            MM25DGame.Instance.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            if (player1)
            {
                if ((MM25DGame.Instance.Players.Count < 1) || (MM25DGame.Instance.Players[0].Robot == null))
                {
                    return;
                }

                //else set the locally-kept player variable to the robot owned by the player
                robot = (MM25DGame.Instance.Players[0].Robot as ProtoMan);
            }
            else
            {
                // Following player 1 also requires player 0's robot to exist.
                if ((MM25DGame.Instance.Players.Count < 2) || (MM25DGame.Instance.Players[0].Robot == null) || (MM25DGame.Instance.Players[1].Robot == null))
                {
                    return;
                }

                //else set the locally-kept player variable to the robot owned by the player
                robot = (MM25DGame.Instance.Players[1].Robot as ProtoMan);
            }

            // Cleared every frame, so sinking happens only in frames where the support check sets
            // the velocity again.
            _body.LinearVelocity = new Vector3(0, 0, 0);

            float yo = meshObject.OriginalPosition.Y;
            // Lowest allowed height, 100 units below the start.
            float yf = meshObject.OriginalPosition.Y - 100;
            
			// While the player rises or stands still on the sand, the block's Y is set 5 units
			// below the player body's lower edge and clamped to [yf, yo]. Example: a player at Y
			// 100 with height 20 gives 85; with yo at 80, the block stays at 80.
			if (onSand && robot != null && robot.NewBody != null && robot.NewBody.Body.LinearVelocity.Y >= 0)
			{
				//do stuff only while player is rising (jump acts on quicksand)
				float ytop = robot.NewBody.Body.Position.Y - (robot.NewBody.Body.Height / 2.0f) - 5; //top of player, slightly lowered
                _body.Position = new Vector3(_body.Position.X, MathHelper.Clamp(ytop, yf, yo), _body.Position.Z);
			}
         
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();
            base.Update(gameTime);

                // Without support data, onSand keeps its old value. With support, onSand becomes
                // true only when the supporting entity's tag owner is this mesh.
                if (robot != null && robot.NewBody != null)
                {
					if (robot.NewBody.SupportFinder.SupportData.HasValue)
					{
						onSand = false;
						if (robot.NewBody.SupportFinder.SupportData.Value.Entity != null)
						{
							if ((robot.NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Owner.Equals(meshObject))
							{
								onSand = true;
								_body.LinearVelocity = new Vector3(0, -sinkingspeed, 0);
							}
						}
					}
                }
        }

        /// <summary>
        /// Makes the body kinematic, puts it back at the mesh's original position and stops it.
        /// </summary>
        public void Reset()
        {            
            _body.BecomeKinematic();
            _body.Position = meshObject.OriginalPosition;
            _body.LinearVelocity = Vector3.Zero;
        }
    }
}
