/*
 * Drives a stun projectile that, once active, follows a fixed path through hard-coded world
 * coordinates and then drops onto the first player's robot. Shoot records the launch direction,
 * and each Update steps a state machine of six legs: along X, down, along X, down, along X, then
 * up. Each leg ends by snapping the body to a set coordinate and zeroing its velocity. After the
 * last leg the projectile travels the opposite way along X until it passes player 0's robot, then
 * accelerates downward and removes itself on reaching ground. A collision with a player-group
 * collidable stuns the ProtoMan that owns it and removes the projectile.
 */
namespace MM25D
{
    using Microsoft.Xna.Framework;

    public class SparkManProjectile3 : Projectile
    {
        /// <summary>
        /// Path legs in the order Update visits them: X legs move along X with the sign of the
        /// launch direction, Y legs move vertically, and NONE means the path is finished so only
        /// the chase and drop logic runs. The status field starts at X1, the enum's default value.
        /// </summary>
        enum projectile3Status { X1, Y1, X2, Y2, X3, Y3, NONE }
        projectile3Status status;

        private Vector3 endpos = Vector3.Zero;
        private Vector3 startpos;
        private Vector3 InitialDir;
        private Vector3 gravity;
        /// <summary>
        /// Builds a dynamic 4-unit box of mass 10 that does no damage but carries the STUN damage
        /// ID, hooks the initial-collision handler, and chooses the enemy or player weapon
        /// collision group from the player flag.
        /// </summary>
        public SparkManProjectile3(Vector3 position, float init, bool player, Robot parent) : base(new BEPUphysics.Entities.Prefabs.Box(position, 4, 4, 4), damageID.STUN, false, parent)
        {
            Damage = 0;
            halfWidth = 2;
            robot = parent;
            this.Body.BecomeDynamic(10);
            this.Body.IsAffectedByGravity = true;
            gravity = Vector3.Down;
            Body.CollisionInformation.Events.InitialCollisionDetected += this.Events_InitialCollisionDetected;
            if (!player)
            {
                _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            }
            else
            {
                _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Weapons;
            }

            // _maxLifeTime is compared with _lifeTime, which Update advances by elapsed seconds
            // scaled by Globals.speedPlayer while the projectile is inactive.
            _maxLifeTime = 1.5f;
            _dist = 40;


            startpos = position;
            _player = player;
            // The path legs in Update move at speed 120, which Update assigns on every active
            // frame before any leg reads it.
            speed = 30;

            // A zero inverse inertia tensor gives the box infinite rotational inertia, so contacts
            // cannot make it rotate while Update drives it along single axes.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
            TextureResizeFactor = 0.3f;

            AnimationSet = Globals.AnimationSets["SparkBusterProjectile"];
            setAnimationSequence("ProjectileA", false, 0, 0, -1, true);
            speed = 3;

            // The tag lets other collision handlers reach this projectile from its physics body.
            EntityTag pTag = new EntityTag();
            pTag.Owner = this;
            _body.Tag = pTag;
            // ecc is queried only in the falling phase, where its OnGround result ends the
            // projectile.
            ecc = new ProjectileCharacterController(Body as BEPUphysics.Entities.Prefabs.Box, this, parent);

        }
        bool firstlanding = false;
        ProjectileCharacterController ecc;
        Robot robot;
        /// <summary>
        /// Half the box's edge length of 4; leg boundaries are tested against the box edge (centre
        /// plus or minus this value) rather than its centre.
        /// </summary>
        int halfWidth;

        /// <summary>
        /// Runs when a new contact pair starts. Only player-group collidables are handled, and
        /// their Tag is expected to be a CharacterSynchronizer whose body tag's owner is a
        /// ProtoMan. The discharge sound plays only if that ProtoMan is not already stunned, so
        /// hitting a stunned target stays silent, but the stun flag is set and the projectile
        /// removed either way.
        /// </summary>
        private void Events_InitialCollisionDetected(BEPUphysics.Collidables.MobileCollidables.EntityCollidable sender, BEPUphysics.Collidables.Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair)
        {
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
            {
                if (!(((other.Tag as CharacterSynchronizer).Body.Tag as EntityTag).Owner as ProtoMan).Stunned)
                {
                    AudioPlayer.PlaySfx("enker_discharge_big");
                }
                (((other.Tag as CharacterSynchronizer).Body.Tag as EntityTag).Owner as ProtoMan).Stunned = true;
                this.Remove();
            }
        }

        /// <summary>
        /// Stores the direction as InitialDir, whose X sign picks the boundary each leg uses. A
        /// launch toward +X or -Z flips the sprite horizontally.
        /// </summary>
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            Body.LinearVelocity = Vector3.Zero;
            _flyDirection = Direction;
            InitialDir = Direction;
            currentDir = Direction;
            if (currentDir == Vector3.UnitX)
            {
                MirrorHz = true;
            }
            if (currentDir == -Vector3.UnitZ)
            {
                MirrorHz = true;
            }

            // currentDir is cleared so the chase direction comes only from the end of the Y3 leg.
            currentDir = Vector3.Zero;

        }
        BoundingBox contactMesh;
        bool goingDown = false;
        bool chasing = false;
        Vector3 currentDir;
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Removing here does not return, so the rest of Update still runs on this frame.
            if (this._lifeTime >= this._maxLifeTime || this._terminate)
            {
                this.Remove();
            }
            if (!isActive)
            {
                _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;

                if (_lifeTime >= _maxLifeTime)
                {
                    this.Remove();

                }

            }
            if (!isActive)
            {
                return;
            }
            speed = 120;

            // Falling phase: each frame subtracts 20 from vertical velocity while it is above
            // -150, not counting gravity, so from 0 it reaches -160 after eight frames. The
            // projectile is removed once the controller reports ground. The early return keeps the
            // path and chase code from running again.
            if (goingDown)
            {
                chasing = false;
                if (Body.LinearVelocity.Y > -150f)
                {
                    Body.LinearVelocity -= new Vector3(0, 20, 0);
                }
                if (ecc.OnGround())
                {
                    Remove();
                }
                return;
            }

            // Each case sets its leg's velocity every frame. Once the box edge crosses that leg's
            // boundary, it snaps the body to a fixed coordinate, zeroes velocity and advances
            // status, and the next frame starts the next leg.
            switch (status)
            {
                case projectile3Status.X1:
                    // Vector3 multiplication is component-wise, so this gives (speed *
                    // InitialDir.X, 0, 0); for example, InitialDir (-1, 0, 0) with speed 120 moves
                    // at -120 along X.
                    Body.LinearVelocity = Vector3.UnitX * speed * InitialDir;
                    if (InitialDir.X > 0)
                    {
                        // Example: moving toward +X with the centre at 2129, the right edge is at
                        // 2131, past 2130, so the body is placed at X 2132 and Y1 begins.
                        if (this.Body.Position.X + halfWidth > 2130)
                        {
                            Body.Position = new Vector3(2130 + halfWidth, Body.Position.Y, Body.Position.Z);
                            status = projectile3Status.Y1;
                            Body.LinearVelocity = Vector3.Zero;
                        }
                    }
                    else if (this.Body.Position.X - halfWidth < 2110)
                    {
                        Body.Position = new Vector3(2110 - halfWidth, Body.Position.Y, Body.Position.Z);
                        status = projectile3Status.Y1;
                        Body.LinearVelocity = Vector3.Zero;
                    }
                    break;
                case projectile3Status.Y1:
                    // Y1 moves straight down whatever the launch direction.
                    Body.LinearVelocity = -Vector3.UnitY * speed;

                    if (Body.Position.Y - halfWidth < -105)
                    {
                        Body.Position = new Vector3(Body.Position.X, -105 + halfWidth, Body.Position.Z);
                        status = projectile3Status.X2;
                        Body.LinearVelocity = Vector3.Zero;
                    }
                    break;
                case projectile3Status.X2:
                    Body.LinearVelocity = Vector3.UnitX * speed * InitialDir;

                    if (InitialDir.X > 0)
                    {
                        if (this.Body.Position.X + halfWidth > 2150)
                        {
                            Body.Position = new Vector3(2150 + halfWidth, Body.Position.Y, Body.Position.Z);
                            status = projectile3Status.Y2;
                            Body.LinearVelocity = Vector3.Zero;
                        }
                    }
                    else if (this.Body.Position.X - halfWidth < 2090)
                    {
                        Body.Position = new Vector3(2090 - halfWidth, Body.Position.Y, Body.Position.Z);
                        status = projectile3Status.Y2;
                        Body.LinearVelocity = Vector3.Zero;
                    }
                    break;
                case projectile3Status.Y2:
                    Body.LinearVelocity = -Vector3.UnitY * speed;
                    // The bottom of the second descent depends on direction: -125 after a launch
                    // toward +X, -115 otherwise.
                    if (InitialDir.X > 0)
                    {
                        if (Body.Position.Y - halfWidth < -125)
                        {
                            Body.Position = new Vector3(Body.Position.X, -125 + halfWidth, Body.Position.Z);
                            status = projectile3Status.X3;
                            Body.LinearVelocity = Vector3.Zero;
                        }
                    }
                    else if (Body.Position.Y - halfWidth < -115)
                    {
                        Body.Position = new Vector3(Body.Position.X, -115 + halfWidth, Body.Position.Z);
                        status = projectile3Status.X3;
                        Body.LinearVelocity = Vector3.Zero;
                    }
                    break;
                case projectile3Status.X3:
                    Body.LinearVelocity = Vector3.UnitX * speed * InitialDir;

                    if (InitialDir.X > 0)
                    {
                        // Unlike the earlier X legs, this one snaps the centre inside its
                        // boundary, to 2198 or 2042.
                        if (this.Body.Position.X + halfWidth > 2200)
                        {
                            Body.Position = new Vector3(2200 - halfWidth, Body.Position.Y, Body.Position.Z);
                            status = projectile3Status.Y3;
                            Body.LinearVelocity = Vector3.Zero;
                        }
                    }
                    else if (this.Body.Position.X - halfWidth < 2040)
                    {
                        Body.Position = new Vector3(2040 + halfWidth, Body.Position.Y, Body.Position.Z);
                        status = projectile3Status.Y3;
                        Body.LinearVelocity = Vector3.Zero;
                    }
                    break;
                case projectile3Status.Y3:
                    // The last leg climbs until the top edge passes -25, then switches to chasing
                    // in the X direction opposite to the launch.
                    Body.LinearVelocity = Vector3.UnitY * speed;

                    if (Body.Position.Y + halfWidth > -25)
                    {
                        Body.Position = new Vector3(Body.Position.X, -25 - halfWidth, Body.Position.Z);
                        chasing = true;
                        status = projectile3Status.NONE;
                        if (InitialDir.X > 0)
                        {
                            currentDir = -Vector3.UnitX;
                        }
                        else
                        {
                            currentDir = Vector3.UnitX;
                        }

                        Body.LinearVelocity = Vector3.Zero;
                    }
                    break;
            }
            // Chasing starts on the same frame status becomes NONE and is the only logic that runs
            // on later frames. It tracks only player 0: once the projectile's X passes that
            // robot's X in its travel direction, it stops and goingDown begins the drop on the
            // next frame. With no robot present, no stop condition is checked.
            if (chasing)
            {
                Body.LinearVelocity = currentDir * speed;
                if (MM25DGame.Instance.Players[0].Robot != null)
                {
                    if (currentDir == Vector3.UnitX && Body.Position.X > MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.X)
                    {
                        goingDown = true;

                        Body.LinearVelocity = Vector3.Zero;
                    }
                    if (currentDir == -Vector3.UnitX && Body.Position.X < MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.X)
                    {
                        goingDown = true;

                        Body.LinearVelocity = Vector3.Zero;
                    }
                }
            }
        }
    }
}
