/*
 * Runs a snake enemy whose physics box carries its sprite, while separate level meshes named in
 * its spawn parameters form a tail that ripples up and down and a body that is shown only while it
 * lives. Update drives two independent loops. The first is a tail wave stepped every 120 scaled
 * milliseconds on its own timer. The second is a blink/shoot state machine in which one _elapsed
 * counter serves as blink timer, volley countdown and gap between shots. Shoot picks a player on
 * the side the sprite faces and launches a BigSnakeyProjectile, which keeps a fixed velocity
 * toward that point until its lifetime ends. Remove stops the tail and hides and detaches the body
 * meshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BEPUphysics;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class BigSnakey : Robot
    {

        /// <summary>
        /// Milliseconds scaled by Globals.speedPlayer, shared by the blink timer, the volley
        /// countdown and the shot gap; each state change in Update resets or offsets it.
        /// </summary>
        private float _elapsed;

        /// <summary>
        /// Scaled milliseconds left before a volley may start; cut by the time spent before each
        /// blink so the countdown survives blink resets, and restored to SHOOTINGTIME times
        /// speedPlayer after a volley.
        /// </summary>
        private float _ShootTime;

        /// <summary>
        /// Tail wave accumulator, kept apart from _elapsed so blink and shoot resets never shift
        /// the wave timing.
        /// </summary>
        private float elapsedTime;

        /// <summary>
        /// Vertical speed of a moving tail segment; over one 120 ms step at speedPlayer 1 a segment
        /// moves about 3.6 units.
        /// </summary>
        private float TAILSPEED = 30f;

        private float TAILUPDATETIME = 120f;

        /// <summary>
        /// Shots fired in the current volley, counting the one fired on entering SHOOTING.
        /// </summary>
        private float _shotsFired;

        /// <summary>
        /// Volley length drawn in Update; a volley of n fires exactly n projectiles.
        /// </summary>
        private float _targetShots = 2;

        private float SHOOTINGTIME = 3000f;

        /// <summary>
        /// _elapsed must exceed this before the next shot or the end of the volley is checked.
        /// </summary>
        private float DELAYPERPROJECTILE = 500f;

        /// <summary>
        /// Random delay below maximumblinkingtime before the next blink, redrawn at each blink.
        /// </summary>
        private float _blinkTime;

        private State _state;

        private int maximumblinkingtime = 3000;

		private BEPUphysics.Entities.Prefabs.Box _body;

        private Vector3 _size = new Vector3(0.8f, 0.8f, 1f);

        Random r;

        /// <summary>
        /// Level meshes matched by name in Init: tail segments are moved by velocity in the wave,
        /// body meshes are enabled and given physics while the enemy lives.
        /// </summary>
        List<MeshObject> tail = new List<MeshObject>();
        List<MeshObject> body = new List<MeshObject>();

        /// <summary>
        /// Per-index wave state: offset stepping between -2 and 2, its direction, and whether the
        /// wave has reached that index. Init leaves one more entry here than in tail, because the
        /// tail loop reads goingUp[i + 1].
        /// </summary>
        List<int> tailPos = new List<int>();
        List<bool> goingUp = new List<bool>();
        List<bool> startedMoving = new List<bool>();

        /// <summary>
        /// Starts the volley countdown at the full SHOOTINGTIME before any speed scaling.
        /// </summary>
        public BigSnakey()
        {
            this._ShootTime = SHOOTINGTIME;
            this._className = "BigSnakey";
            this.damageID = MM25D.damageID.BIGSNAKEY;
            damageVal = 8f;
        }

        public override void Activate(object sender)
        {
            // Needs the closest player within both ranges; Init sets both to float.MaxValue, so
            // any finite distance activates.
            _activated = XdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // Seeds the random source used for blink delays and volley sizes, and draws the first
            // blink delay from 0 to 2999.
            r = new Random();
            _blinkTime = r.Next(maximumblinkingtime);
            XdistanceActivate = float.MaxValue;
            YdistanceActivate = float.MaxValue;

            MM25DContentLibBase.SpawnableParameters_BigSnakey a = parameters as MM25DContentLibBase.SpawnableParameters_BigSnakey;

            _life = 11f;
            this.UniqueName = parameters.UniqueName;
            // Box with mass 20 made kinematic at once, so it is placed by code rather than pushed
            // by collisions.
            _body = new BEPUphysics.Entities.Prefabs.Box(parameters.Position, 35f, 25f, 12f, 20f);
            _body.BecomeKinematic();
            MM25DGame.Instance.PhysicsSystem.Add(_body);

            this.damageChart.Add(MM25D.damageID.MEGABUSTER, 1f);
            this.damageChart.Add(MM25D.damageID.TIMEBUSTER, 1f);
            this.damageChart.Add(MM25D.damageID.STARCRASH, 1f);
            this.damageChart.Add(MM25D.damageID.QUICKBOOMERANG, 1f);
            this.damageChart.Add(MM25D.damageID.SEARCHSNAKE, 1f);
            this.damageChart.Add(MM25D.damageID.TORNADOSHOT, 1/4f);
            this.damageChart.Add(MM25D.damageID.SHADOWBLADE, 1.5f);
            this.damageChart.Add(MM25D.damageID.PHARAOHSHOTS, 1f);
            this.damageChart.Add(MM25D.damageID.PHARAOHSHOTM, 1f);
            this.damageChart.Add(MM25D.damageID.PHARAOHSHOTL, 1f);
            this.damageChart.Add(MM25D.damageID.LASERTRIDENT, 1f);

            this._sprite = new SpriteObject(_body);
            // An inversed spawn mirrors the sprite offset, 52 units to the opposite side of the
            // body.
            if (!a.inversed)
            {
                this._sprite.CenterOffsetY = -52;
            }
            else
            {
                this._sprite.CenterOffsetY = 52;
            }
            this._sprite.TextureResizeFactor = 0.3f;
            _sprite.MirrorHz = a.facingRight;
            _sprite.Invert = a.inversed;
            this._sprite.AnimationSet = Globals.AnimationSets[_className];
            // Setting Blink with Animate false shows a still frame; the same pair of calls returns
            // the sprite to rest after each blink or volley.
            this._sprite.setAnimationSequence("Blink", false, 0, 0, -1, true);
            this._sprite.Animate = false;


            // Add to components
            MM25DGame.Instance.Components.Add(this);

            this._body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            this._body.Tag = tag;

            // A zero inverse inertia tensor keeps the box from rotating.
            this._body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0, 0, 0,
                                                                                           0, 0, 0,
                                                                                           0, 0, 0);

            

            // Scans every game component for mesh objects whose names appear in the spawn
            // parameter's tail or body lists. Tail matches are added in component order, and that
            // order fixes which segment the wave reaches first.
            foreach (Microsoft.Xna.Framework.IGameComponent c in MM25DGame.Instance.Components)
            {
                MeshObject m = c as MeshObject;
                if (m != null)
                {

                    foreach (String s in a.tail)
                    {
                        if (m.Mesh.Name.Equals(s))
                        {
                            // Each tail segment restarts from its original position, so the wave
                            // starts from rest however the segment was left before.
                            m.Body.Position = m.OriginalPosition;
                            tail.Add(m);
                            tailPos.Add(0);
                            goingUp.Add(true);
                            startedMoving.Add(false);
                        }
                    }
                    foreach (String s in a.body)
                    {
                        if (m.Mesh.Name.Equals(s))
                        {
                            body.Add(m);
                            m.Enabled = true;
                            m.Visible = true;

                            // Adds the body only when it is absent, so a mesh already in the
                            // physics system is not added twice.
                            if (!MM25DGame.Instance.PhysicsSystem.Entities.Contains(m.Body))
                            {
                                MM25DGame.Instance.PhysicsSystem.Add(m.Body);
                            }
                        }
                    }
                }
            }

            // Extra trailing entry so goingUp[i + 1] exists for the last tail segment.
            tailPos.Add(0);
            goingUp.Add(true);
            startedMoving.Add(false);

        }

        public override void Update(GameTime gameTime)
        {
            // A dead enemy is killed before any other work this frame.
            if (this._life <= 0f)
            {
                this.Kill();
                return;
            }

            if (!_activated)
            {
                this.Activate(null);
            }

            // base.Update runs even before activation; only the tail and attack logic below wait
            // for it.
            base.Update(gameTime);
            if(!_activated)
            {
                return;
            }

            if (tail.Count != 0)
            {
                // Counts scaled milliseconds; the wave runs only when at least one tail mesh was
                // matched.
                elapsedTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;

                if (elapsedTime >= TAILUPDATETIME)
                {
                    // Shifts each entry to the next index, so the state set at index 0 travels one
                    // index down the tail per step.
                    for (int i = (tailPos.Count - 1); i > 0; i--)
                    {
                        tailPos[i] = tailPos[i - 1];
                        goingUp[i] = goingUp[i - 1];
                        startedMoving[i] = startedMoving[i - 1];
                    }

                    // Bounces the head between -2 and 2. From 0 going up it steps 1, 2, 1, 0, -1,
                    // -2, -1, 0, a cycle of eight steps.
                    if (tailPos[0] == 2)
                    {
                        goingUp[0] = false;
                    }
                    else if (tailPos[0] == -2)
                    {
                        goingUp[0] = true;
                    }

                    startedMoving[0] = true;
                    if (goingUp[0])
                    {
                        tailPos[0]++;
                    }
                    else
                    {
                        tailPos[0]--;
                    }

                    // Once the wave has reached a segment, that segment keeps the up or down
                    // velocity read from the entry after its own index until the next step.
                    for (int i = (tail.Count - 1); i >= 0; i--)
                    {
                        if (startedMoving[i])
                        {
                            if (goingUp[i + 1])
                            {
                                tail[i].Body.LinearVelocity = new Vector3(0, TAILSPEED * Globals.speedPlayer, 0);
                            }
                            else
                            {
                                tail[i].Body.LinearVelocity = new Vector3(0, -TAILSPEED * Globals.speedPlayer, 0);
                            }
                            // When the first player, taken as ProtoMan, stands on this moving
                            // segment, that player is snapped to 7.4 units above the segment top
                            // and stopped, so it rides the segment instead of sliding off.
                            if ((MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.SupportFinder.supports.Count > 0)
                            {
                                foreach (SupportContact support in (MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.SupportFinder.Supports)
                                {
                                    if (support.Entity.Equals(tail[i].Body))
                                    {
                                        (MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.Position = new Vector3((MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.Position.X, tail[i].Body.Position.Y + tail[i].Body.HalfHeight + 7.4f, (MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.Position.Z);
                                        (MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.Body.LinearVelocity = Vector3.Zero;
                                    }
                                }
                            }
                        }
                    }

                    // Keeps the remainder rather than zeroing it, so 130 ms leaves 10 ms toward
                    // the next step; at most one step runs per frame.
                    elapsedTime = elapsedTime - TAILUPDATETIME;
                }
            }

            this.MakeDamage();

            if (_state == State.BLINK)
            {
                // An empty sequence name marks the end of the one-shot blink; the sprite returns
                // to its still frame and the enemy goes idle.
                if (this._sprite.GetAnimSequence().Equals(""))
                {
                    this._sprite.setAnimationSequence("Blink", false, 0, 0f, -1, true);
                    this._sprite.Animate = false;
                    _state = State.IDLE;
                }
            }

            if (_state == State.WANTSTOSHOOT)
            {
                // Waits until no blink is playing, and the Attack check stops the volley from
                // restarting in a later frame.
                if (!this._sprite.GetAnimSequence().Equals("Blink") || !this._sprite.Animate)
                {
                    if (!this._sprite.GetAnimSequence().Equals("Attack"))
                    {
                        this._elapsed = 0f;
                        this._sprite.setAnimationSequence("Attack", false, 0, 0f, -1, true);
                        this.Shoot();
                        this._shotsFired = 1;

                        this._state = State.SHOOTING;
                        // r.Next(10) gives 0 to 9: 0 to 4 picks 2 shots (50%), 5 to 6 picks 3
                        // (20%), 7 to 9 picks 4 (30%).
                        int number = r.Next(10);
                        if (number < 5)
                        {
                            this._targetShots = 2;
                        }
                        else if(number < 7)
                        {
                            this._targetShots = 3;
                        }
                        else
                        {
                            this._targetShots = 4;
                        }
                    }
                }

            }

            if (_state == State.SHOOTING)
            {
                if (this._elapsed > DELAYPERPROJECTILE)
                {
                    // Post-increment compares the old count. With a target of 2: the entry shot
                    // leaves 1, so 1 < 2 fires a second shot; the next check sees 2 < 2 fail and
                    // ends the volley.
                    if (this._shotsFired++ < _targetShots)
                    {
                        this.Shoot();
                        this._elapsed = 0f;
                    }
                    else
                    {
                        this._ShootTime = SHOOTINGTIME*Globals.speedPlayer;
                        this._shotsFired = 0f;
                        this._state = State.IDLE;
                        this._sprite.setAnimationSequence("Blink", false, 0, 0f, -1, true);
                        this._sprite.Animate = false;
                    }
                    // Runs after both branches, so a shot leaves _elapsed at -500 and the next
                    // check comes about 1000 scaled ms later.
                    this._elapsed -= DELAYPERPROJECTILE;
                }
            }

            this._elapsed += gameTime.ElapsedGameTime.Milliseconds*Globals.speedPlayer;

            // Starts a volley only when the countdown has run out and the sprite is on screen;
            // otherwise the request waits.
            if (this._elapsed > this._ShootTime && this._state != State.SHOOTING)
            {
                if (this._sprite.Onscreen)
                {
                    this._state = State.WANTSTOSHOOT;
                }
            }

            // Blinks only from IDLE, once _elapsed passes the random blink delay, then moves the
            // spent time off the volley countdown. Example: a countdown of 3000 and a blink at
            // 1200 leaves 1800 and _elapsed at 0.
            if (this._elapsed > this._blinkTime && this._state == State.IDLE)
            {
                this._sprite.Animate = true;
                this._sprite.setAnimationSequence("Blink", true, 0, 0f, -1, false);


                this._blinkTime = r.Next(maximumblinkingtime);

                // wait random time
                this._state = State.BLINK;

                // remove some elapsed time that needs to shoot
                this._ShootTime -= this._elapsed;
                this._elapsed = 0f;


            }
        }


        /// <summary>
        /// returns True if the Robot can shoot at the player, according to the Robot's running direction
        /// </summary>
        /// <param name="p">The player to check</param>
        /// <returns>True or False</returns>
        private bool CanShootPlayer(Player p)
        {
            // get his instance
            Robot r = p.Robot;

            // A player counts only when strictly on the side the sprite faces: left when not
            // mirrored, right when mirrored. A player at the same X is never targeted.
            if (r.Sprite.Body.Position.X < this._sprite.Body.Position.X && !this._sprite.MirrorHz)
            {
                return true;
            }
            if (r.Sprite.Body.Position.X > this._sprite.Body.Position.X && this._sprite.MirrorHz)
            {
                return true;
            }

            return false;
        }

        private bool Shoot()
        {
            Vector3 targetPosition = Vector3.Zero;
            bool blsC1 = false;
            bool blsC2 = false;
            // The second player is checked only in multiplayer mode; otherwise blsC2 stays false.
            blsC1 = CanShootPlayer(MM25DGame.Instance.Players[0]);
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
            {
                blsC2 = CanShootPlayer(MM25DGame.Instance.Players[1]);
            }
            if (!blsC1 && !blsC2)
            {
                targetPosition = Vector3.Zero;
            }
            else if (blsC1 && blsC2)
            {
                // When both players are on the facing side, the closest one is the target.
                targetPosition = ClosestPlayer().Robot.Sprite.Body.Position;
            }
            else if (blsC1)
            {
                targetPosition = MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position;
            }
            else if (blsC2)
            {
                targetPosition = MM25DGame.Instance.Players[1].Robot.Sprite.Body.Position;
            }

            // With no player on the facing side, no projectile is made and Shoot returns false. A
            // target exactly at the origin is handled the same way.
            if (targetPosition == Vector3.Zero)
            {
                return false;
            }

            Vector3 position;

            // Mirrored spawns shift 5 units right and 3 up from the body; unmirrored ones shift 5
            // left and 3 down. Invert does not change the offset.
            if (this._sprite.MirrorHz)
            {
                if (this._sprite.Invert)
                {
                    position = this._sprite.Body.Position - new Vector3(-5f, -3f, 0f);
                }
                else
                {
                    position = this._sprite.Body.Position - new Vector3(-5f, -3f, 0f);
                }
            }
            else if (this._sprite.Invert)
            {
                position = this._sprite.Body.Position + new Vector3(-5f, -3f, 0f);
            }
            else
            {
                position = this._sprite.Body.Position + new Vector3(-5f, -3f, 0f);
            }

            BigSnakeyProjectile source = new BigSnakeyProjectile(position, 0f, this._sprite.RotateZ, this);


            // Aims from the body centre, not from the offset spawn point, so the flight direction
            // ignores the 5 by 3 offset.
            source.Shoot(_sprite.Body.Position, targetPosition);
            return true;
        }

        public override void Kill()
        {
            base.Kill();
            // The drop lands 10 units along the camera's right vector from the body.
            MM25D.PowerUp.BasicRandomDrop(_body.Position + MM25DGame.Instance.Camera.Right(this) * 10, this._sprite.RotateZ);
            AudioPlayer.PlaySfx("explosion_a");
            new ExplosionEffect(this._body.Position, ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0f);
        }

        public override void Remove()
        {
            // Stops each tail segment so it stays where it is rather than drifting.
            for (int i = 0; i < tail.Count; i++)
            {
                tail[i].Body.LinearVelocity = new Vector3(0, 0, 0);
            }

            for (int i = 0; i < body.Count; i++)
            {
                body[i].Enabled = false;
                body[i].Visible = false;

                // Detaches body meshes only when present, which matches the guarded add in Init.
                if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(body[i].Body))
                {
                    MM25DGame.Instance.PhysicsSystem.Remove(body[i].Body);
                }
            }

            base.Remove();
        }


    }

    /// <summary>
    /// Sphere projectile that keeps a fixed velocity toward the target chosen in Shoot until its
    /// lifetime ends or it is terminated.
    /// </summary>
    public class BigSnakeyProjectile : Projectile
    {

        Vector3 startpos;
        Vector3 origin;
        Vector3 endpos = Vector3.Zero;

        /// <summary>
        /// Radius 5 sphere; it deals 3 damage, pierces, and lives 5.5 scaled seconds.
        /// </summary>
        public BigSnakeyProjectile(Vector3 position, float init, bool ZAxis, Robot owner) : base(new BEPUphysics.Entities.Prefabs.Sphere(position, 5f), damageID.BIGSNAKEY, ZAxis, owner)
        {
            Damage = 3;
            // Gravity is on, but Update replaces the velocity every frame while the projectile is
            // active.
            _body.IsAffectedByGravity = true;
            _maxLifeTime = 5.5f;
            pierces = true;

            this.startpos = position;

            this.CenterOffsetY = -12f;
            this.TextureResizeFactor = 0.3f;

            this.AnimationSet = Globals.AnimationSets["EnemyProjectile"];
            this.setAnimationSequence("Enemy_Projectile_Big_Snakey", false, 0, 0f, -1, true);

            // Set the collision rules
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;

            // Set the EntityTag of this object
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.WeaponProjectile;
            this.Body.Tag = tag;

        }

        /// <summary>
        /// Stores the unit direction from Position to target in origin, replacing the Position
        /// stored just before, and starts the flight at 150 units per second.
        /// </summary>
        public override void Shoot(Vector3 Position, Vector3 target)
        {
            this.origin = Position;
            Vector3 direction = target - Position;
            direction.Normalize();
            origin = direction;
            _body.LinearVelocity = direction * 150;


        }

        public override void Update(GameTime gameTime)
        {
            // Lifetime runs in seconds scaled by Globals.speedPlayer, matching the seconds-based
            // _maxLifeTime.
            _lifeTime += ((float)gameTime.ElapsedGameTime.TotalSeconds) * Globals.speedPlayer;

            if (isActive)
            {
                // Reapplies the stored direction at 150 scaled by speedPlayer each frame, so
                // speed-setting changes take effect at once.
                this._body.LinearVelocity = origin * 150*Globals.speedPlayer;
            }
            // Removal comes before base.Update, which still runs in the frame the projectile is
            // removed.
            if (_lifeTime >= _maxLifeTime || _terminate)
            {
                Remove();
            }
            base.Update(gameTime);
        }

        public override void Remove()
        {
            base.Remove();
        }

    }
}
