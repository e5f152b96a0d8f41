//
// Walking Bomb
// 
// Meant to showcase the basic behaviour of a walking robot
// 
// Important fields: _parameters, walkdir, _body
// 
// Important components: rayCastUpperWall()
// 

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics;

namespace MM25D
{
    public class WalkingBomb : Robot
    {
        float _elapsed;
        CharacterController _body;
        /// <summary>
        /// Position at the last takeoff, compared on landing to detect a jump that made no headway.
        /// </summary>
        Vector3 prejumppos;
        /// <summary>
        /// Count of landings within 5 units of their takeoff point; at 3 the walk direction is
        /// reversed.
        /// </summary>
        int amountofjumpsstuck;

        // data the robot where created with
        MM25DContentLibBase.SpawnableParameters_WalkingBomb _parameters;
        /// <summary>
        /// Current walk direction, first taken from the spawn parameters and reversed when the
        /// robot is stuck.
        /// </summary>
        Vector3 walkdir;

        /// <summary>
        /// Set when a jump starts and cleared on the first landing after it.
        /// </summary>
        bool jumping;

        /// <summary>
        /// Damage passed to the explosion spawned by Kill.
        /// </summary>
        float DAMAGEEXPLOSION = 6;

        public WalkingBomb()
        {
            _className = "WalkingBomb";		    ///name of XML
            _life = 1;						    ///starting life
            // Subtracted from the body's velocity on every Update on top of world gravity, scaled
            // by speedPlayer squared.
            AdditionalGravity = new Vector3(0, 6.5f, 0);
            this.damageID = damageID.WALKINGBOMB;
            damageVal = 4;
        }
        

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {


            _parameters = parameters as MM25DContentLibBase.SpawnableParameters_WalkingBomb;

            _body = new CharacterController(parameters.Position, 10, 10, 5, 1, 40, CollisionDefinitions.CollisionGroups.NCEnemies, this);

            UniqueName = parameters.UniqueName;
    
            MM25DGame.Instance.PhysicsSystem.Add(_body);

            _body.AffectedByTimeStop = true;


            // Takeoff speed used by Jump.
            _body.JumpSpeed = 153;

            #region load sprite
            _sprite = new SpriteObject(_body.Body);
            _sprite.CenterOffsetY = -14;
            // Physics gravity is off for the body; Update applies gravity itself through velocity
            // changes.
            _body.Body.IsAffectedByGravity = false;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Run", false);
            #endregion

            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body.Body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            // WALL
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }

            // tell if I'm invertet or not
            setInvertMovement(parameters.inverted);

            //visualmirror
            if (!parameters.inverted)
            {
                // The sprite is mirrored when the walk direction equals the camera's Right vector,
                // and the test is reversed for inverted robots.
                Sprite.MirrorHz = _parameters.walkDir == MM25DGame.Instance.Camera.Right(this);
            }
            else
            {
                Sprite.MirrorHz = _parameters.walkDir != MM25DGame.Instance.Camera.Right(this);
            }

            walkdir = _parameters.walkDir;



            #region Entity tag
            EntityTag _tag = new EntityTag();
            _tag.Owner = this;
            _body.Body.Tag = _tag;
            #endregion




            //register the updating
            MM25DGame.Instance.Components.Add(this);

            _body.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
        }

        public override void Deactivate(object sender)
        {
            if(DistanceToClosestPlayer() > distanceDeActivate) { Remove(); }
        }
        public override void Update(GameTime gameTime)
        {
            Deactivate(null);

            base.Update(gameTime);
            // Gravity settings are reapplied every frame, so the body's own gravity stays off
            // while the explicit velocity changes below take effect.
            _body.Body.IsAffectedByGravity = false;

            _body.AffectedByTimeStop = true;
            Sprite.AffectedByTimeMan = true;

            // gravity
            _body.Body.LinearVelocity -= AdditionalGravity*Globals.speedPlayer*Globals.speedPlayer;

            _body.Body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * (gameTime.ElapsedGameTime.Seconds * Globals.speedPlayer) * Globals.speedPlayer;

            // Caps falling speed: Y velocity may not drop below world gravity's Y value, so with
            // gravity (0, -g, 0) the bomb never falls faster than g.
            if (_body.Body.LinearVelocity.Y < MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity.Y)
            {
                _body.Body.LinearVelocity = new Vector3(_body.Body.LinearVelocity.X, MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity.Y, _body.Body.LinearVelocity.Z);
            }

			if (_life <= 0)
				Kill();
            // A landing is counted when the body has support, a jump is active and vertical speed
            // is below 10.
            if(_body.SupportFinder.HasSupport && jumping && _body.Body.LinearVelocity.Y < 10)
            {
                jumping = false;
                if(Vector3.Distance(_body.Position, prejumppos) < 5)
                {
                    amountofjumpsstuck++;
                }
                if(amountofjumpsstuck >= 3)
                {
                    amountofjumpsstuck = 0;
                    // Reverses relative to the spawn direction, not the current one, and flips the
                    // sprite to match.
                    walkdir = -_parameters.walkDir;
                    Sprite.MirrorHz = !Sprite.MirrorHz;
                }
            }
            // get timer go ofth
            _elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // walk
            _body.MovementDirection = walkdir * .5f;






            // A wall ahead, or one found by a 6-unit upper ray in the facing direction, stops
            // horizontal motion while keeping vertical speed.
            if (_body.HitWallFront((Sprite.MirrorHz ? 1 : 1)) || _body.rayCastUpperWall(6, Sprite.MirrorHz ? -MM25DGame.Instance.Camera.Right(this) : MM25DGame.Instance.Camera.Right(this)))
            {
                _body.Body.LinearVelocity = new Vector3(0, _body.Body.LinearVelocity.Y, 0);
            }
            else
            {
                _body.Body.LinearVelocity = new Vector3(_body.MovementDirection.X * 100 * Globals.speedPlayer, _body.Body.LinearVelocity.Y, (_body.MovementDirection.Z * 100 * Globals.speedPlayer));
            }

            MakeDamage();

            // A negative walk component means the robot faces the camera's left, so the 10-unit
            // jump ray is cast that way; otherwise it is cast toward Right.
            if (walkdir.Z < 0 || walkdir.X < 0)
            {

                if (_body.rayCastUpperWall(10, -MM25DGame.Instance.Camera.Right(this)) && _body.isTouchingGround())
                {
                    prejumppos = _body.Position;
                    // Jumps only when on the ground, and records the takeoff point for the stuck
                    // check.
                    _body.Jump();
                    jumping = true;
                }
            }
            else if (_body.rayCastUpperWall(10, MM25DGame.Instance.Camera.Right(this)) && _body.isTouchingGround())
            {
                prejumppos = _body.Position;
                _body.Jump();
                jumping = true;
            }

        }

        public override void Kill()
        {
            // Plays an explosion sound and spawns a damaging explosion and a random drop. It then
            // removes the robot without calling base.Kill.
            AudioPlayer.PlaySfx("explosion_a");
            new ExplosionEffect(_body.Position, ExplosionEffect.ExplosionType.ExplosionC, GetOrientation()).SetDamage(DAMAGEEXPLOSION);
            PowerUp.BasicRandomDrop(_body.Position,_sprite.RotateZ);

            Remove();
        }
    }
}
