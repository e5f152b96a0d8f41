/*
 * Flying enemy that patrols between two points from its spawn data and, every 2.5 seconds of game
 * time, fires two projectiles at the nearest player in a V-shaped spread. Init builds a 10-unit
 * physics box without gravity or rotation and pins it to its spawn plane with a joint. It also
 * attaches the sprite and registers the robot as a game component, so Update runs each frame.
 * Update switches between patrolling and shooting through the _elapsedTime timer and the shoting
 * flag. Kill drops a random power-up where the body was.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;

namespace MM25D
{
    public class Tondeall : Robot
    {
        /// <summary>
        /// Patrol speed, used as the length of the linear velocity vector.
        /// </summary>
        float SPEED = 22;
        /// <summary>
        /// Milliseconds between volleys, compared with _elapsedTime.
        /// </summary>
        float SHOOTINGINTERVAL = 2500;
        /// <summary>
        /// Total spread in degrees between the two shots of a volley; each shot is rotated half of
        /// it away from the aim line.
        /// </summary>
        float ANGLEBETWEENSHOTS = 45;
        float PROJECTILESPEED = 100;
        /// <summary>
        /// Scales a random value in [-1, 1) that is added in degrees to both shot angles, so the
        /// whole pair turns together.
        /// </summary>
        float RANDOMNESS;
        float _elapsedTime;
		#region variables

		private Box _body;
		private EnemyCharacterController _ecc;


		Vector3 startPos;
        Vector3 endPos;
        bool movingTowardsEnd = false;
        bool shoting = false;
        #endregion

        public SpriteObject Body
        {
            get { return _sprite; }
        }

        #region methods

        public Tondeall()
		{
			_className = "Tondeall";		///name of XML
			_life = 3;						///starting life
            damageID = damageID.TONDEALL;
            damageVal = 4;
			
		}

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // Parameters are read as the Jamacy parameter type, which carries the patrol
            // endpoints.
            MM25DContentLibBase.SpawnableParameters_Jamacy parameter = parameters as MM25DContentLibBase.SpawnableParameters_Jamacy;
            startPos = parameter.startPos;
            endPos = parameter.endPos;

            _body = new Box(parameter.startPos, 10, 10, 10);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;

            damageChart.Add(damageID.LASERTRIDENT, 0.5f);
            damageChart.Add(damageID.SHADOWBLADE, 3f);

            _body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_body);

            #region assigning entity tag, so other objects can identify the robot
            UniqueName = parameters.UniqueName;
			EntityTag et = new EntityTag();
			et.Owner = this;
			_body.Tag = et;
            #endregion
            #region defining inertia tensor (the robot is made infinitely heavy)

            // An all-zero inverse inertia tensor means rotational impulses have no effect, so
            // collisions cannot spin the body.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3()
            {
                M11 = 0,
                M12 = 0,
                M13 = 0,

                M21 = 0,
                M22 = 0,
                M23 = 0,

                M31 = 0,
                M32 = 0,
                M33 = 0,

            };
            #endregion
            #region load sprite
            _sprite = new SpriteObject(_body);
			_sprite.CenterOffsetY = -0;
			_sprite.TextureResizeFactor = 0.3f;
			_sprite.AnimationSet = Globals.AnimationSets[_className];
			_sprite.setAnimationSequence("Fly", false);
            #endregion
            //define the controller
            _ecc = new EnemyCharacterController(_body, _sprite);

            //register the updating
            MM25DGame.Instance.Components.Add(this);

            // Constrains the body to the plane through its spawn position with normal +Z, so it
            // keeps its starting Z.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body,null, _body.Position, new Vector3(0, 0, 1), _body.Position);

            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            // WALL
            if (parameter.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }

            // tell if I'm invertet or not
            setInvertMovement(parameter.inverted);

            //visualmirror
            Sprite.MirrorHz = parameter.inverted;
        }

        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate) { Remove(); }
        }

        public override void Update(GameTime gameTime)
        {
            if (!_activated)
            {
                Activate(null);
            }
            if (_activated)
            {
               Deactivate(null);
            }
            #region basic updates
            base.Update(gameTime);
			if (_life <= 0)
				Kill();
            #endregion

            MakeDamage();

            // ElapsedGameTime.Milliseconds is the millisecond part of the frame time, which for a
            // normal frame is the whole frame duration.
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
            if (_elapsedTime >= SHOOTINGINTERVAL && !shoting)
            {
                shoting = true;
            }

            // A volley is fired in the same frame the flag is set, and the timer resets to 0 at
            // the end of it.
            if (shoting)
            {
                // Unit vector from this robot toward the closest player's body.
                Vector3 respons = ClosestPlayer().Robot.Sprite.Body.Position - Body.Body.Position;
                respons.Normalize();
                float randomness = ((new Random().Next(0, 1000) - 500) / 500f);
                randomness *= RANDOMNESS;
                Vector3 respons2 = respons;

                if (CurrentIgnoredAxisISZ())
                {
                    // With the Z axis ignored the aim is rotated about Z, otherwise about X, so
                    // the spread lies in the plane of play; e.g. aiming along (1,0,0) with a 45
                    // degree spread and no randomness gives about (0.924, 0.383, 0) and (0.924,
                    // -0.383, 0).
                    respons = Vector3.Transform(respons, Matrix.CreateRotationZ(MathHelper.ToRadians(ANGLEBETWEENSHOTS / 2 + randomness)));
                    respons2 = Vector3.Transform(respons2, Matrix.CreateRotationZ(MathHelper.ToRadians((ANGLEBETWEENSHOTS / 2) * -1 + randomness)));
                }
                else
                {
                    respons = Vector3.Transform(respons, Matrix.CreateRotationX(MathHelper.ToRadians(ANGLEBETWEENSHOTS / 2 + randomness)));
                    respons2 = Vector3.Transform(respons2, Matrix.CreateRotationX(MathHelper.ToRadians((ANGLEBETWEENSHOTS / 2) * -1 + randomness)));
                }

                if (CurrentIgnoredAxisISZ())
                {
                    // Clears the ignored component so both shots stay in the plane.
                    respons.Z = 0;
                    respons2.Z = 0;
                }
                else
                {
                    respons.X = 0;
                    respons2.X = 0;
                }
                shoting = false;
                // Both branches fire two 3-damage projectiles at PROJECTILESPEED; they differ only
                // in passing MirrorHz or RotateZ as the fourth constructor argument.
                if (InvertMovement())
                {
                    NewShotmanProjectile proyectile = new NewShotmanProjectile(_sprite.Body.Position, 0, false, _sprite.MirrorHz,this);
                    NewShotmanProjectile proyectile2 = new NewShotmanProjectile(_sprite.Body.Position, 0, false, _sprite.MirrorHz,this);
                    proyectile.Damage = 3;
                    proyectile2.Damage = 3;

                    proyectile.Shoot(_sprite.Body.Position, respons, PROJECTILESPEED);
                    proyectile2.Shoot(_sprite.Body.Position, respons2, PROJECTILESPEED);
                }
                else
                {
                    NewShotmanProjectile proyectile3 = new NewShotmanProjectile(_sprite.Body.Position, 0, false, _sprite.RotateZ, this);
                    NewShotmanProjectile proyectile4 = new NewShotmanProjectile(_sprite.Body.Position, 0, false, _sprite.RotateZ, this);
                    proyectile3.Damage = 3;
                    proyectile4.Damage = 3;

                    proyectile3.Shoot(_sprite.Body.Position, respons, PROJECTILESPEED);
                    proyectile4.Shoot(_sprite.Body.Position, respons2, PROJECTILESPEED);
                }
                _elapsedTime = 0;
            }


            else
            {

            // Direction flips within 2 units of the endpoint being approached, a tolerance that
            // keeps a per-frame step from jumping past the exact point.
            if(movingTowardsEnd && Vector3.Distance(Sprite.Body.Position, endPos) < 2)
            {
                movingTowardsEnd = false;
            }
            else if (!movingTowardsEnd && Vector3.Distance(Sprite.Body.Position, startPos) < 2)
            {
                movingTowardsEnd = true;
            }
            Vector3 velocity = Vector3.Zero;
            // Velocity always lies along the start-to-end line; e.g. start (0,0,0) and end
            // (100,0,0) give (22,0,0) toward the end and (-22,0,0) on the way back. In a shooting
            // frame this branch is skipped, so the body keeps its previous velocity.
            velocity = endPos - startPos;
            if (!movingTowardsEnd)
            {
                velocity *= -1;
            }
            velocity.Normalize();
            _body.LinearVelocity = velocity * SPEED;
            }


        }

        public override void Kill()
		{
			base.Kill();
            // Drops a random power-up at the body's last position after the base kill logic runs.
            PowerUp.BasicRandomDrop(_body.Position,_sprite.RotateZ);
		}




        #endregion

    }
}
