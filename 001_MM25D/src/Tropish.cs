/*
 * Enemy that moves at a constant speed toward the camera's left while bobbing up and down around
 * its spawn height. Each Update shifts the body's Y, sets its horizontal velocity and scans its
 * collision pairs for a water entity. After a one-second grace period the robot is removed once it
 * is invisible or no longer touching water. Kill drops a random power-up before the base kill
 * logic runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace MM25D
{
    public class Tropish : Robot
    {

        /// <summary>
        /// Game-time milliseconds since spawn, scaled by Globals.speedPlayer, compared with
        /// minimumlifetime.
        /// </summary>
        float elapsedlifetime;
        /// <summary>
        /// Grace period in milliseconds during which neither removal check applies, so the robot is
        /// not removed in its first frames.
        /// </summary>
        float minimumlifetime = 1000;




        #region variables

        /// <summary>
        /// Horizontal speed, 143 units per second before the speedPlayer factor.
        /// </summary>
        float speed = 0.143f*1000;

		private Box _body;

        /// <summary>
        /// Half the height of the bob band: Y moves between originalPos.Y - 1 and originalPos.Y +
        /// 1.
        /// </summary>
        float HOVERHEIGHT = 1f;
        float HOVERSPEED = 0.14f;
        bool goingUp = true;

        Vector3 originalPos;


		#endregion
		#region methods

		public Tropish()
		{
			_className = "Tropish";		///name of XML
            _life = 1;						///starting life
            damageID = damageID.TROPISH;
            damageVal = 3;
        }


		public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
		{
            _body = new Box(parameters.Position, 18, 10, 18);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;




            #region assigning entity tag, so other objects can identify the robot
            UniqueName = parameters.UniqueName;
			EntityTag et = new EntityTag();
			et.Owner = this;
			_body.Tag = et;
            #endregion

            #region load sprite
            _sprite = new SpriteObject(_body);
			_sprite.CenterOffsetY = -0;
            originalPos = parameters.Position;
			_sprite.TextureResizeFactor = 0.3f;
			_sprite.AnimationSet = Globals.AnimationSets[_className];
			_sprite.setAnimationSequence("Attack", false);
            #endregion
            MM25DGame.Instance.PhysicsSystem.Add(_body);

            //register the updating
            MM25DGame.Instance.Components.Add(this);

            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            // WALL
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }

            // tell if I'm invertet or not
            setInvertMovement(parameters.inverted);

            //visualmirror
            Sprite.MirrorHz = parameters.inverted;
        }

        


        public override void Deactivate(object sender)
        {
            if(DistanceToClosestPlayer() > distanceDeActivate) { Remove(); }
        }

        public override void Update(GameTime gameTime)
        {
            Deactivate(null);
            #region Hovering
            elapsedlifetime += gameTime.ElapsedGameTime.Milliseconds*Globals.speedPlayer;
            // While goingUp is set Y decreases, and the flag flips at each limit of the band; at
            // HOVERSPEED 0.14 and speedPlayer 1, one 2-unit sweep takes about 15 frames.
            if (goingUp)
            {
                _body.Position -= new Vector3(0, HOVERSPEED * Globals.speedPlayer, 0);
                if (_body.Position.Y <= originalPos.Y - HOVERHEIGHT)
                {
                    goingUp = false;
                }
            }
            else
            {
                _body.Position += new Vector3(0, HOVERSPEED * Globals.speedPlayer, 0);
                if (_body.Position.Y >= originalPos.Y + HOVERHEIGHT)
                {
                    goingUp = true;
                }
            }
            #endregion


            if (!_sprite.Visible && elapsedlifetime >= minimumlifetime)
            {
                Remove();
            }

            bool hitWater = false;
            MakeDamage();

            #region water
            // Sets hitWater when the entity on the other side of a pair carries a Water-type tag.
            foreach (CollidablePairHandler pair in _body.CollisionInformation.Pairs)
            {
                var otherOwner = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB) as Collidable;
                var other = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as EntityCollidable;
                
                if (pair.EntityA.Tag != null)
                {
                    
                    if ((pair.EntityA.Tag as EntityTag).Type == EntityTag.EntityType.Water ? pair.EntityA.Tag != null : pair.EntityB.Tag != null)
                    {
                        EntityTag _hittedTag = other.Entity.Tag as EntityTag;
                        if (_hittedTag != null)
                        {
                            if(_hittedTag.Type == EntityTag.EntityType.Water)
                            { 
                                hitWater = true;
                        }

                        }
                    }
                }
                
            }
            // Removal ends the update early, so the velocity and life checks below are skipped.
            if(!hitWater &&( elapsedlifetime >= minimumlifetime))
            {
                Remove();
                return;
            }
            #endregion

            // Velocity points along the negative of the camera's Right vector and is reset every
            // frame.
            _body.LinearVelocity =  -MM25DGame.Instance.Camera.Right(this)*speed*Globals.speedPlayer;
			if (_life <= 0)
				Kill();

			base.Update(gameTime);
		}

		public override void Kill()
		{
            PowerUp.BasicRandomDrop(_body.Position,_sprite.RotateZ);
			base.Kill();
		}
		#endregion

        
	}
}
