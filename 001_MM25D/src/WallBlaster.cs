/*
 * Defines a stationary enemy that wakes when a player is within range on both X and Y, turns its
 * sprite toward the closest player each frame, and fires bursts of projectiles on a timer. Init
 * builds the kinematic physics box, the sprite and a plane constraint, and registers the object as
 * a game component so Update runs each frame. Update handles activation, a two-frame animation
 * toggle and a burst state machine driven by _elapsedAttack, _attacking, _shot and the projectile
 * counters. The aim sequence chosen at the end of one Update sets the shot direction used by the
 * next. Kill drops a power-up and Dispose releases the sprite.
 */
using System;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Entities;
using MM25DContentLibBase;
using BEPUphysics;
using static MM25D.CollisionDefinitions;

namespace MM25D
{
    public class WallBlaster : Robot
    {
        /// <summary>
        /// Accumulates scaled milliseconds and toggles frame between 0 and 1 every 150 of them.
        /// </summary>
        private float _elapsed;
        /// <summary>
        /// Time since the last fire or cooldown step inside a burst, compared against SHOOTINGTIME.
        /// </summary>
        private float _elapsedShooting;
        /// <summary>
        /// Time since the last burst started or ended; a new burst begins once this reaches
        /// ATTACKTIME while no burst is running.
        /// </summary>
        private float _elapsedAttack;
        /// <summary>
        /// True from the start of a burst until the cooldown after its last shot; it also switches
        /// the sprite between Idle_ and Shoot_ sequences.
        /// </summary>
        private bool _attacking;
        /// <summary>
        /// Alternates each burst between a firing step and a cooldown step, so each projectile
        /// takes two SHOOTINGTIME periods.
        /// </summary>
        private bool _shot;
        private Box _body;
        /// <summary>
        /// Animation frame index, always 0 or 1, passed to every setAnimationSequence call in
        /// Update.
        /// </summary>
        private int frame;
        private Random r;
        /// <summary>
        /// projectilesCounter is the number of shots in the current burst, 2 or 3. projectiles
        /// counts the shots taken so far, including ones that spawned nothing.
        /// </summary>
        private int projectilesCounter, projectiles;
        /// <summary>
        /// Both are milliseconds, scaled by Globals.speedPlayer as time accumulates: ATTACKTIME is
        /// the pause between bursts and SHOOTINGTIME is the length of each fire or cooldown step.
        /// </summary>
        private int ATTACKTIME = 1000, SHOOTINGTIME = 150;
        Vector3 _size = new Vector3(.8f, .8f, 1f);

        public WallBlaster()
        {
            _className = "WallBlaster";
            damageID = MM25D.damageID.WALLBLASTER;
            damageVal = 4;
            // Starting above ATTACKTIME makes the first burst begin on the first Update after
            // activation.
            _elapsedAttack = 1500f;
        }
        /// <summary>
        /// Both the X and the Y distance to the closest player must be under their limits, which
        /// Init sets to 250. Otherwise the flag is cleared.
        /// </summary>
        public override void Activate(object sender)
        {
            if (XdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate)
                _activated = true;
            else
                _activated = false;
        }
        /// <summary>
        /// Past distanceDeActivate the enemy is removed from play, rather than only being marked
        /// inactive.
        /// </summary>
        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
                Remove();
        }       
        /// <summary>
        /// Expects parameters to be a SpawnableParameters_PetitSnakey, because pars is dereferenced
        /// without a null check. Init must run before Update, since it creates _body, _sprite and
        /// r.
        /// </summary>
        public override void Init(SpawnableParametersBase parameters)
        {
            r = new Random();
            XdistanceActivate = 250;
            YdistanceActivate = 250;

            SpawnableParameters_PetitSnakey pars = parameters as SpawnableParameters_PetitSnakey;
            _life = 2f;
            UniqueName = parameters.UniqueName;
            // A 6 by 12 by 6 box of mass 20 centred on the spawn position. BecomeKinematic then
            // keeps forces and contacts from moving it.
            _body = new Box(parameters.Position, 6, 12, 6, 20f);            

            _body.BecomeKinematic();
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            _sprite = new SpriteObject(_body);
            // The Y offset flips sign with the inversed flag, so the sprite is shifted to the
            // other side of the body.
            if (!pars.inversed)
                _sprite.CenterOffsetY = -2f;
            else
                _sprite.CenterOffsetY = 2f;
            
            _sprite.TextureResizeFactor = .3f;
            _sprite.MirrorHz = pars.facingRight;
            _sprite.Invert = pars.inversed;
            // The animation set is looked up by _className, so Globals.AnimationSets needs an
            // entry under "WallBlaster".
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle_Forward", false, 0, 0, -1, true);
            _sprite.Animate = true;          

            // Adding the object to the game's components is what gets Update called each frame.
            MM25DGame.Instance.Components.Add(this);

            // The NCEnemies group puts the body under that group's collision rules. The EntityTag
            // stores this object on the body, so code that holds the physics entity can reach its
            // owner.
            _body.CollisionInformation.CollisionRules.Group = CollisionGroups.NCEnemies;
            EntityTag et = new EntityTag();
            et.Owner = this;
            _body.Tag = et;

            // A zero inverse inertia tensor keeps the body from rotating.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();
            // A point-on-plane joint with a Z normal, anchored at the spawn position, holds the
            // body on the Z plane where it spawned.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            // XAxisBounded switches the enemy to the DEPTH orientation. That changes both the aim
            // angle and the shot axes used in Update.
            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);

        }
        /// <summary>
        /// Steps run in a fixed order: the death check, the activation or removal check,
        /// base.Update, then the timers, the burst logic and finally the aiming.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (_life <= 0)
                Kill();
            // An inactive enemy re-checks its range each frame, and an active one only checks
            // whether to be removed. If it activates, the removal check runs on that same frame.
            if (!_activated)
                Activate(null);
            if (_activated)
                Deactivate(null);
            base.Update(gameTime);
            // Nothing below runs while the enemy is inactive, so every timer pauses until a player
            // comes within range.
            if (!_activated)
                return;
            Sprite.CenterOffsetX = 0;
            // Captured before any shooting happens, but used only for aiming at the end of this
            // method.
            Vector3 targetPos = ClosestPlayer().Robot.Sprite.Body.Position;

            MakeDamage();

            _elapsed += (float)gameTime.ElapsedGameTime.TotalMilliseconds * Globals.speedPlayer;
            _elapsedAttack += (float)gameTime.ElapsedGameTime.TotalMilliseconds * Globals.speedPlayer;
            // Subtracting 150 rather than zeroing keeps the leftover time, so the 0/1 toggle holds
            // an even pace.
            if (_elapsed >= 150)
            {
                frame = (frame + 1) % 2;
                _elapsed -= 150;
            }
            //attacking animation
            if (_elapsedAttack >= ATTACKTIME && !_attacking)
            {
                // Starting a burst clears the pending-shot flag, resets both counters and restarts
                // the attack timer.
                _attacking = true;
                _shot = false;
                // r.Next(2, 4) returns 2 or 3, because the upper bound is exclusive.
                projectilesCounter = r.Next(2, 4);
                projectiles = 0;
                _elapsedAttack = 0;
            }
            if (_attacking)
            {  
                _elapsedShooting += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                // A firing step needs SHOOTINGTIME to have passed, no shot awaiting its cooldown,
                // and shots left in the burst. Example with 3 shots at speedPlayer 1: fire at
                // about 150 ms, cooldown at 300, fire at 450, cooldown at 600, fire at 750, and
                // the cooldown at 900 ends the burst.
                if (_elapsedShooting >= SHOOTINGTIME && !_shot && projectiles < projectilesCounter)
                {

                    Vector3 posModif = Vector3.Zero;
                    _shot = true;
                    _elapsedShooting = 0;
                    projectiles++;
                    {
                        // The direction is read from the sequence chosen at the end of the
                        // previous Update. Each Shoot_ sequence sets a Y slope: 1.5, 1 or 0.5 for
                        // Up_3 to Up_1, 0 for Forward, and -0.5, -1 or -1.5 for Down_1 to Down_3.
                        // If the current sequence is not a Shoot_ one, v stays zero.
                        Vector3 v = Vector3.Zero;
                        // Once the unused axis is zeroed below, an unmirrored sprite fires toward
                        // -X in WIDTH and a mirrored one toward +X. In DEPTH, an unmirrored sprite
                        // fires toward +Z and a mirrored one toward -Z.
                        if (Sprite.GetAnimSequence().Equals("Shoot_Up_3"))
                        {
                            if (GetOrientation() == Orientation.WIDTH)
                            {
                                if (!Sprite.MirrorHz)
                                {
                                    v = new Vector3(-1, 1.5f, 1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                                else
                                {
                                    v = new Vector3(1, 1.5f, -1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                            }
                            else if (GetOrientation() == Orientation.DEPTH)
                            {
                                if (!Sprite.MirrorHz)
                                {
                                    v = new Vector3(1, 1.5f, 1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                                else
                                {
                                    v = new Vector3(-1, 1.5f, -1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                            }
                        }
                        if (Sprite.GetAnimSequence().Equals("Shoot_Up_2"))
                        {
                            if (GetOrientation() == Orientation.WIDTH)
                            {
                                if (!Sprite.MirrorHz)
                                {
                                    v = new Vector3(-1, 1, 1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                                else
                                {
                                    v = new Vector3(1, 1, -1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                            }
                            else if (GetOrientation() == Orientation.DEPTH)
                            {
                                if (!Sprite.MirrorHz)
                                {
                                    v = new Vector3(1, 1, 1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                                else
                                {
                                    v = new Vector3(-1, 1, -1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                            }
                        }
                        if (Sprite.GetAnimSequence().Equals("Shoot_Up_1"))
                        {
                            v = new Vector3(1, .5f, 1);
                            if (GetOrientation() == Orientation.WIDTH)
                            {
                                if (!Sprite.MirrorHz)
                                {
                                    v = new Vector3(-1, .5f, 1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                                else
                                {
                                    v = new Vector3(1, .5f, -1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                            }
                            else if (GetOrientation() == Orientation.DEPTH)
                            {
                                if (!Sprite.MirrorHz)
                                {
                                    v = new Vector3(1, .5f, 1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                                else
                                {
                                    v = new Vector3(-1, .5f, -1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                            }
                        }
                        if (Sprite.GetAnimSequence().Equals("Shoot_Forward"))
                        {
                            if (GetOrientation() == Orientation.WIDTH)
                            {
                                if (!Sprite.MirrorHz)
                                {
                                    v = new Vector3(-1, 0, 1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                                else
                                {
                                    v = new Vector3(1, 0, -1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                            }
                            else if (GetOrientation() == Orientation.DEPTH)
                            {
                                if (!Sprite.MirrorHz)
                                {
                                    v = new Vector3(1, 0, 1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                                else
                                {
                                    v = new Vector3(-1, 0, -1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                            }
                        }
                        if (Sprite.GetAnimSequence().Equals("Shoot_Down_1"))
                        {
                            if (GetOrientation() == Orientation.WIDTH)
                            {
                                if (!Sprite.MirrorHz)
                                {
                                    v = new Vector3(-1, -.5f, 1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                                else
                                {
                                    v = new Vector3(1, -.5f, -1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                            }
                            else if (GetOrientation() == Orientation.DEPTH)
                            {
                                if (!Sprite.MirrorHz)
                                {
                                    v = new Vector3(1, -.5f, 1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                                else
                                {
                                    v = new Vector3(-1, -.5f, -1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                            }
                        }
                        if (Sprite.GetAnimSequence().Equals("Shoot_Down_2"))
                        {
                            if (GetOrientation() == Orientation.WIDTH)
                            {
                                if (!Sprite.MirrorHz)
                                {
                                    v = new Vector3(-1, -1, 1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                                else
                                {
                                    v = new Vector3(1, -1, -1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                            }
                            else if (GetOrientation() == Orientation.DEPTH)
                            {
                                if (!Sprite.MirrorHz)
                                {
                                    v = new Vector3(1, -1, 1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                                else
                                {
                                    v = new Vector3(-1, -1, -1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                            }
                        }
                        if (Sprite.GetAnimSequence().Equals("Shoot_Down_3"))
                        {
                            if (GetOrientation() == Orientation.WIDTH)
                            {
                                if (!Sprite.MirrorHz)
                                {
                                    v = new Vector3(-1, -1.5f, 1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                                else
                                {
                                    v = new Vector3(1, -1.5f, -1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                            }
                            else if (GetOrientation() == Orientation.DEPTH)
                            {
                                if (!Sprite.MirrorHz)
                                {
                                    v = new Vector3(1, -1.5f, 1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                                else
                                {
                                    v = new Vector3(-1, -1.5f, -1);
                                    posModif = new Vector3(0, 0, 0);
                                }
                            }
                        }
                        // Zeroing the axis the enemy does not play along keeps v in its play
                        // plane. For example, Shoot_Down_2 in WIDTH, unmirrored, gives (-1, -1,
                        // 0).
                        if (GetOrientation() == Orientation.DEPTH)
                            v.X = 0;
                        else
                            v.Z = 0;

                        // Shoot is given a target point one unit along v from the body. When v is
                        // zero no projectile is created, yet projectiles has already been
                        // incremented.
                        if (v != Vector3.Zero)
                            new PetitSnakeyProjectile(_body.Position + posModif, 1f, GetOrientation() != Orientation.WIDTH, this, 100f).Shoot(_body.Position + posModif, _body.Position + v);
                    }
                }
                else if (_elapsedShooting >= SHOOTINGTIME && _shot)
                {
                    // The cooldown step re-arms _shot. After the last shot of a burst it also ends
                    // the burst and restarts the ATTACKTIME wait from zero.
                    _elapsedShooting = 0;
                    _shot = false;
                    if (projectiles >= projectilesCounter)
                    {
                        _attacking = false;
                        _elapsedAttack = 0;
                    }
                }
            }
            {
                // The angle is measured in the play plane: Y against X in WIDTH, and Y against Z
                // in DEPTH, where the X-based angle is replaced.
                float yDiff = targetPos.Y - _body.Position.Y;
                float xDiff = targetPos.X - _body.Position.X;
                float zDiff = targetPos.Z - _body.Position.Z;

                float angle = (float)Math.Atan2(yDiff, xDiff);                
                if (GetOrientation() == Orientation.DEPTH)
                    angle = (float)Math.Atan2(yDiff, zDiff);
                float angleDegrees = MathHelper.ToDegrees(angle) ;

                // Math.Atan2 returns degrees in (-180, 180], so adding 360 to negative values maps
                // the result into [0, 360). Here 0 points along +X (or +Z) and 90 points straight
                // up.
                if (angleDegrees < 0)
                    angleDegrees += 360;
                // The ranges are tested in order, so a shared boundary goes to the first range
                // that holds it; exactly 90 selects Up_2, not Up_3. Example: a target 10 to the
                // left and 10 above in WIDTH gives atan2(10, -10) = 135 degrees, which selects
                // Up_2. A level target directly to the left gives 180, which selects Forward.
                if (angleDegrees >= 0 && angleDegrees <= 30)
                {
                    if (!_attacking)
                        _sprite.setAnimationSequence("Idle_Up_1", true, frame, 0, -1, true);
                    else
                        _sprite.setAnimationSequence("Shoot_Up_1", true, frame, 0, -1, true);

                }
                else if (angleDegrees > 30 && angleDegrees <= 90)
                {
                    if (!_attacking)
                        _sprite.setAnimationSequence("Idle_Up_2", true, frame, 0, -1, true);
                    else
                        _sprite.setAnimationSequence("Shoot_Up_2", true, frame, 0, -1, true);
                }
                else if (angleDegrees >= 90 && angleDegrees <= 120)
                {
                    if (!_attacking)
                        _sprite.setAnimationSequence("Idle_Up_3", true, frame, 0, -1, true);
                    else
                        _sprite.setAnimationSequence("Shoot_Up_3", true, frame, 0, -1, true);
                }
                else if (angleDegrees > 120 && angleDegrees <= 135)
                {
                    if (!_attacking)
                        _sprite.setAnimationSequence("Idle_Up_2", true, frame, 0, -1, true);
                    else
                        _sprite.setAnimationSequence("Shoot_Up_2", true, frame, 0, -1, true);
                }
                else if (angleDegrees > 135 && angleDegrees <= 150)
                {
                    if (!_attacking)
                        _sprite.setAnimationSequence("Idle_Up_1", true, frame, 0, -1, true);
                    else
                        _sprite.setAnimationSequence("Shoot_Up_1", true, frame, 0, -1, true);
                }
                else if (angleDegrees > 150 && angleDegrees <= 195)
                {
                    if (!_attacking)
                        _sprite.setAnimationSequence("Idle_Forward", true, frame, 0, -1, true);
                    else
                        _sprite.setAnimationSequence("Shoot_Forward", true, frame, 0, -1, true);
                }
                else if (angleDegrees >= 195 && angleDegrees <= 210)
                {
                    if (!_attacking)
                        _sprite.setAnimationSequence("Idle_Down_1", true, frame, 0, -1, true);
                    else
                        _sprite.setAnimationSequence("Shoot_Down_1", true, frame, 0, -1, true);
                }
                else if (angleDegrees > 210 && angleDegrees <= 225)
                {
                    if (!_attacking)
                        _sprite.setAnimationSequence("Idle_Down_2", true, frame, 0, -1, true);
                    else
                        _sprite.setAnimationSequence("Shoot_Down_2", true, frame, 0, -1, true);
                }
                else if (angleDegrees > 225 && angleDegrees <= 270)
                {
                    if (!_attacking)
                        _sprite.setAnimationSequence("Idle_Down_3", true, frame, 0, -1, true);
                    else
                        _sprite.setAnimationSequence("Shoot_Down_3", true, frame, 0, -1, true);
                }
                else if (angleDegrees > 270 && angleDegrees < 300)
                {
                    // The open bounds here and in the next range leave exactly 300 to the final
                    // catch-all, which picks Forward. Angles from 330 up to 360 end there as well.
                    if (!_attacking)
                        _sprite.setAnimationSequence("Idle_Down_2", true, frame, 0, -1, true);
                    else
                        _sprite.setAnimationSequence("Shoot_Down_2", true, frame, 0, -1, true);
                }
                else if (angleDegrees > 300 && angleDegrees < 330)
                {
                    if (!_attacking)
                        _sprite.setAnimationSequence("Idle_Down_1", true, frame, 0, -1, true);
                    else
                        _sprite.setAnimationSequence("Shoot_Down_1", true, frame, 0, -1, true);
                }
                else if(angleDegrees < 90 || angleDegrees > 270)
                {
                    if (!_attacking)
                        _sprite.setAnimationSequence("Idle_Forward", true, frame, 0, -1, true);
                    else
                        _sprite.setAnimationSequence("Shoot_Forward", true, frame, 0, -1, true);
                }
                else
                    _sprite.currentFrame = frame;

            }
        }

        /// <summary>
        /// True when the player is on the side the sprite faces: lower X for an unmirrored sprite,
        /// higher X for a mirrored one. Equal X gives false, and only X is compared, whatever the
        /// orientation.
        /// </summary>
        private bool CanShootPlayer(Player p)
        {
            Robot rp = p.Robot;
           if (rp.Sprite.Body.Position.X < _sprite.Body.Position.X && _sprite.MirrorHz == false)
                return true;
            if (rp.Sprite.Body.Position.X > _sprite.Body.Position.X && _sprite.MirrorHz == true)
                return true;
            return false;
        }

        /// <summary>
        /// Keeps only the players the sprite faces, preferring the closest when both qualify, and
        /// fires one projectile at the chosen target. Player 2 is checked only in MULTIPLAYER mode.
        /// Vector3.Zero doubles as the no-target marker, so a target exactly at the origin also
        /// makes this return false.
        /// </summary>
        private bool Shoot()
        {
            Vector3 targetPos = Vector3.Zero;
            bool p1valid = false;
            bool p2valid = false;
            p1valid = CanShootPlayer(MM25DGame.Instance.Players[0]);
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                p2valid = CanShootPlayer(MM25DGame.Instance.Players[1]);

            if (!p1valid && !p2valid)
                targetPos = Vector3.Zero;
            else
                if (p1valid && p2valid)
                {
                    targetPos = ClosestPlayer().Robot.Sprite.Body.Position;
                }
                else if(p1valid)
                {
                    targetPos = MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position;
                }
                else if(p2valid)
                {
                    targetPos = MM25DGame.Instance.Players[1].Robot.Sprite.Body.Position;
                }

            if (targetPos == Vector3.Zero)
                return false;
            // The projectile starts 4 units toward the facing side. An inverted sprite uses (+5,
            // +3) when mirrored and (-3, +2.5) when unmirrored. Shoot itself is given the body
            // centre, not startPos, as its origin.
            Vector3 startPos;
            if (_sprite.MirrorHz)
            {
                if (_sprite.Invert)
                    startPos = _sprite.Body.Position - new Vector3(-5, -3, 0);
                    else
                    startPos = _sprite.Body.Position - new Vector3(-4, 0, 0);
            }
            else
            {
                if (_sprite.Invert)
                    startPos = _sprite.Body.Position + new Vector3(-3.0f, 2.5f, 0);
                else
                    startPos = _sprite.Body.Position + new Vector3(-4, 0, 0);
            }
            (new PetitSnakeyProjectile(startPos, 0.0f, (Sprite.RotateZ), this, 0f)).Shoot(_sprite.Body.Position, targetPos);
            return true;
        }

        public override void Kill()
        {
            // Drops a random power-up at the body's position before the base class kill logic
            // runs.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }

        protected override void Dispose(bool disposing)
        {
            // The sprite is disposed only when disposing is true; base.Dispose runs in both cases.
            if (disposing)
            {
                _sprite.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
