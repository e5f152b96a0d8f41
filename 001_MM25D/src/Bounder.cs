/*
 * Runs an enemy that, once a player comes within range or a ProtoMan player attacks, bounces
 * vertically between the heights of two spawn points and fires a spread pair of projectiles at the
 * closest player every few seconds. Init builds the box body, its sprite, its damage chart and a
 * plane joint, and registers them with the physics system and the game components, so it must run
 * before Update. Each Update first handles activation and removal by distance. It then either
 * fires a volley or advances the bounce, never both in the same frame. The bounce comes from
 * velocity changes applied by hand each frame, because engine gravity is switched off for the
 * body.
 */
using System;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using Microsoft.Xna.Framework;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.CollisionRuleManagement;

namespace MM25D
{
    public class Bounder : Robot
    {
        /// <summary>
        /// Exposes the sprite, whose Body is the physics box; Update reads both its own position
        /// and the players' positions through this path.
        /// </summary>
        public SpriteObject Body { get { return _sprite; } }

        /// <summary>
        /// Milliseconds between volleys; Update adds each frame's elapsed milliseconds to
        /// _elapsedTime and compares the total against this.
        /// </summary>
        private float SHOOTINGINTERVAL = 3000;
        /// <summary>
        /// Total spread in degrees between the two projectiles of a volley; each shot is turned by
        /// half of it, to opposite sides.
        /// </summary>
        private float ANGLEBETWEENSHOTS = 45;
        private float PROJECTILESPEED = 60;
        /// <summary>
        /// Scales the random jitter added to both shot angles; the jitter lies in [-1, 0.998] times
        /// this value, in degrees.
        /// </summary>
        private float RANDOMNESS;
        private float _elapsedTime;
        /// <summary>
        /// Set when a player comes near or a ProtoMan attacks; nothing in this class clears it, so
        /// the bouncing continues from then on.
        /// </summary>
        private bool moving;
        private Box _body;
        private EnemyCharacterController _ecc;
        private Vector3 startPos;
        private Vector3 endPos;
        /// <summary>
        /// True while descending toward endPos.Y, false while rising back to startPos.Y; it starts
        /// false.
        /// </summary>
        private bool movingTowardsEnd;
        /// <summary>
        /// Raised when the interval has elapsed and consumed later in the same Update, so each
        /// volley takes exactly one frame.
        /// </summary>
        private bool shoting;

        public Bounder()
            : base()
        {
            // Upward vector that Update adds or subtracts each frame, scaled by
            // Globals.speedPlayer squared, to push the body in its current bounce direction.
            this.AdditionalGravity = new Vector3(0, 5,0);
            _className = "Bounder";
            _life = 3;
            // Update starts the bounce once the closest player is nearer than this distance.
            distanceActivate = 100;
            damageID = MM25D.damageID.BOUNDER;
            damageVal = 4;
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // The spawn data must be of this type, because it supplies the two bounce heights.
            MM25DContentLibBase.SpawnableParameters_Jamacy data = parameters as MM25DContentLibBase.SpawnableParameters_Jamacy;
            startPos = data.startPos;
            endPos = data.endPos;
            // Builds a 10 by 20 by 10 box at the start point; engine gravity is turned off because
            // Update supplies its own vertical forces.
            _body = new Box(data.startPos, 10, 20, 10);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _body.IsAffectedByGravity = false;

            // Sets a damage multiplier for each incoming weapon; the boomerang counts double and
            // every other weapon counts once.
            damageChart.Add(MM25D.damageID.MEGABUSTER, 1);
            damageChart.Add(MM25D.damageID.TIMEBUSTER, 1);
            damageChart.Add(MM25D.damageID.STARCRASH, 1);
            damageChart.Add(MM25D.damageID.QUICKBOOMERANG, 2);
            damageChart.Add(MM25D.damageID.SEARCHSNAKE, 1);
            damageChart.Add(MM25D.damageID.TORNADOSHOT, 1);
            damageChart.Add(MM25D.damageID.SHADOWBLADE, 1);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTS, 1);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTM, 1);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTL, 1);
            damageChart.Add(MM25D.damageID.LASERTRIDENT, 1);

            MM25DGame.Instance.PhysicsSystem.Add(_body);
            this.UniqueName = parameters.UniqueName;

            // The tag lets collision code find this robot from the physics body.
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            // A zero inverse inertia tensor keeps the box from rotating on contacts.
            _body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -18;
            _sprite.TextureResizeFactor = .3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
            _ecc = new EnemyCharacterController(_body, _sprite);

            MM25DGame.Instance.Components.Add(this);
            // Holds the body on the plane through its spawn point with a Z normal, which keeps it
            // in one depth slice.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (parameters.XAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
            }

            this.setInvertMovement(parameters.inverted);
            this.Sprite.MirrorHz = parameters.inverted;

            // Starting the timer full lets the first volley fire on the first moving frame.
            _elapsedTime = this.SHOOTINGINTERVAL;
        }

        public override void Deactivate(object sender)
        {
            // Removes the enemy once the closest player is farther away than the base deactivation
            // distance.
            if (this.DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Activation is tested first, so an enemy that has just activated is checked for
            // removal in the same frame.
            if (!_activated)
            {
                Activate(null);
            }

            if (_activated)
            {
                Deactivate(null);
            }

            base.Update(gameTime);

            // Replaces the offset set in Init, and does so on every frame.
            _sprite.CenterOffsetY = -30;

            // Any attacking ProtoMan starts the bounce: player 0 always counts, and player 1
            // counts only in multiplayer mode.
            if ((((MM25DGame.Instance.Players[0].Robot is ProtoMan) && (((MM25DGame.Instance.Players[0].Robot as ProtoMan)).Attacking))) ||
                ((MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER) && ((MM25DGame.Instance.Players[1].Robot is ProtoMan) && (((MM25DGame.Instance.Players[1].Robot as ProtoMan)).Attacking))))
            {
                moving = true;
                Sprite.setAnimationSequence("Fall", false, 0, 0, -1, true);
            }

            if (this.DistanceToClosestPlayer() < distanceActivate)
            {
                moving = true;
                Sprite.setAnimationSequence("Fall", false, 0, 0, -1, true);
            }

            // Kill is called here, but the rest of Update still runs this frame.
            if (_life <= 0)
            {
                this.Kill();
            }

            if (!moving)
            {
                return;
            }

            // Contact damage is dealt only once the enemy is moving.
            this.MakeDamage();
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
            // At 16 ms frames the 3000 ms interval is reached on the 188th frame, because 187
            // frames give 2992 and 188 give 3008.
            if ((_elapsedTime >= SHOOTINGINTERVAL) && (!shoting))
            {
                shoting = true;
            }

            if (shoting)
            {
                //Se calcula el vector de direccion
                Vector3 vectorDir = (ClosestPlayer().Robot.Sprite.Body.Position - Body.Body.Position);
                vectorDir.Normalize();

                // Next(0, 1000) yields 0 to 999, so after the shift and the division rand lies in
                // [-1, 0.998] before it is scaled.
                float rand = new Random().Next(0, 1000) - 500;
                rand /= 500;
                rand *= RANDOMNESS;
                Vector3 shot2 = vectorDir;
                // When the sprite's RotateZ flag is set, the pair is spread by rotating about X,
                // otherwise about Z; with a 45 degree spread one shot turns +22.5 degrees and the
                // other -22.5 degrees, both plus the same jitter.
                if (_sprite.RotateZ)
                {
                    vectorDir = Vector3.Transform(vectorDir, Matrix.CreateRotationX(MathHelper.ToRadians(((ANGLEBETWEENSHOTS / 2) + rand))));
                    shot2 = Vector3.Transform(shot2, Matrix.CreateRotationX(MathHelper.ToRadians(((-ANGLEBETWEENSHOTS / 2) + rand))));
                }
                else
                {
                    vectorDir = Vector3.Transform(vectorDir, Matrix.CreateRotationZ(MathHelper.ToRadians(((ANGLEBETWEENSHOTS / 2) + rand))));
                    shot2 = Vector3.Transform(shot2, Matrix.CreateRotationZ(MathHelper.ToRadians(((-ANGLEBETWEENSHOTS / 2) + rand))));
                }

                shoting = false;

                //Se crea el proyectil
                NewShotmanProjectile p1 = new NewShotmanProjectile(_sprite.Body.Position, 0, false, _sprite.MirrorHz, this);
                // Both projectiles start at the body centre and differ only in the direction later
                // passed to Shoot.
                NewShotmanProjectile p2 = new NewShotmanProjectile(_sprite.Body.Position, 0, false, _sprite.MirrorHz, this);

                p1.Damage = 3;
                p2.Damage = 3;

                //Se le asigna el vector de velocidad
                p1.Shoot(_sprite.Body.Position, vectorDir, PROJECTILESPEED);
                p2.Shoot(_sprite.Body.Position, shot2, PROJECTILESPEED);

                // Resetting to zero drops any overshoot past the interval, so volleys come at
                // least 3000 ms apart.
                _elapsedTime = 0;
            }
            else
            {
                // Passing below endPos.Y ends a descent: the body is snapped back to that height,
                // plays Impact and then Fall, and gets an upward kick of 200 after its velocity is
                // cleared.
                if (movingTowardsEnd && (Body.Body.Position.Y < endPos.Y))
                {
                    Sprite.Body.Position = new Vector3(Body.Body.Position.X, endPos.Y, Body.Body.Position.Z);
                    Sprite.setAnimationSequence("Impact", false, 0, 0, -1, true);
                    Sprite.setNextAnimationSequence("Fall");
                    movingTowardsEnd = false;
                    Body.Body.LinearVelocity = Vector3.Zero;
                    Body.Body.LinearVelocity += new Vector3(0, 200, 0);
                }
                else if (!movingTowardsEnd && (Body.Body.Position.Y > startPos.Y))
                {
                    Sprite.Body.Position = new Vector3(Body.Body.Position.X, startPos.Y, Body.Body.Position.Z);
                    Sprite.setAnimationSequence("Impact", false, 0, 0, -1, true);
                    Sprite.setNextAnimationSequence("Fall");
                    Body.Body.LinearVelocity = Vector3.Zero;
                    movingTowardsEnd = true;
                }

                Vector3 pathDir = Vector3.Zero;

                pathDir = endPos - startPos;
                if (!movingTowardsEnd)
                {
                    pathDir *= -1;
                }
                pathDir.Normalize();

                // While descending, each frame subtracts AdditionalGravity times speedPlayer
                // squared and adds engine gravity times the frame's seconds times speedPlayer
                // cubed; the rising branch applies the same two terms with opposite signs.
                if (movingTowardsEnd)
                {
                    Body.Body.LinearVelocity -= AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer;
                    Body.Body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * ((float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer) * Globals.speedPlayer;
                }
                else
                {
                    Body.Body.LinearVelocity += AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer;
                    Body.Body.LinearVelocity -= MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * ((float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer) * Globals.speedPlayer;
                }
            }
        }

        /// <summary>
        /// Drops a random power-up at the body's position after the base kill handling.
        /// </summary>
        public override void Kill()
        {
            base.Kill();
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }
    }
}
