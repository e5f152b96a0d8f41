/*
 * Runs a small turret enemy that takes no damage from two weapon types until a player comes within
 * range, then winds up, fires a spread of three projectiles and goes back to hiding. Init builds a
 * character body, sprite and plane joint and registers the enemy with the physics system and the
 * game components. Each Update drives a state machine over NeoMetallState. The attack flag and the
 * _elapsed counter cover the wind-up, while the shared _elapsedTime counter times first the
 * post-shot window and then the idle cooldown. The collision group and the damageChart entries are
 * switched together, so the enemy can be hit only from the start of a wind-up until the post-shot
 * window ends.
 */
namespace MM25D
{
    using BEPUphysics;
    using BEPUphysics.Constraints.TwoEntity.Joints;
    using BEPUphysics.Entities;
    using MM25D;
    using MM25DContentLibBase;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    
    public class Metall : Robot
    {
        /// <summary>
        /// Activation radius compared with DistanceToClosestPlayer(); a wind-up starts only when
        /// the player is closer than this.
        /// </summary>
        private float DISTANCETOACTIVATE = 50f;
        /// <summary>
        /// Wind-up length loaded into _elapsed when an attack starts and counted down in scaled
        /// milliseconds before the shots fire.
        /// </summary>
        private float ShootingTime = 300f;
        /// <summary>
        /// Cooldown loaded into _elapsedTime when the enemy returns to idle, so no new attack can
        /// begin until it has run out.
        /// </summary>
        private float IdleTime = 1100f;
        private float _elapsed;
        private CharacterController _body;
        /// <summary>
        /// Facing chosen at the start of each attack and used only to set MirrorHz.
        /// </summary>
        private bool dir;
        private SpawnableParameters_Default _parameters;
        private NeoMetallState state;
        /// <summary>
        /// Shared countdown that holds postShootingTime during SHOOTING and IdleTime after
        /// returning to IDLE; Update decrements it only while it is positive.
        /// </summary>
        private float _elapsedTime;
        private float postShootingTime = 400f;
        /// <summary>
        /// True from the start of a wind-up until the shots fire; it blocks re-triggering and makes
        /// Update return early during the wind-up.
        /// </summary>
        private bool attack;
        public Metall()
        {
            state = NeoMetallState.IDLE;
            _className = "Metall";
            _life = 1f;
            AdditionalGravity = new Vector3(0, 6.5f, 0);
            damageID = damageID.METALL;
            damageVal = 4f;
        }
        public override void Init(SpawnableParametersBase parameters)
        {
            _parameters = parameters as SpawnableParameters_Default;
            _body = new CharacterController(parameters.Position, 8, 10, 5, 1, 40, CollisionDefinitions.CollisionGroups.NCEnemies, this);
            UniqueName = parameters.UniqueName;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            _sprite = new SpriteObject(_body.Body);
            _sprite.CenterOffsetY = -48;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false);
            // Constrains the body to a plane with normal (0,0,1) through its start position, which
            // holds its Z coordinate in place.
            popjZ = new PointOnPlaneJoint(_body.Body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }
            setInvertMovement(parameters.inverted);
            if (parameters.mirrored)
                Sprite.MirrorHz = true;
            // The tag's Owner lets code that only has the physics body reach this robot.
            var col = new EntityTag();
            col.Owner = this;
            _body.Body.Tag = col;
            MM25DGame.Instance.Components.Add(this);
            // Starts in the invincible group; Update moves it to NCEnemies only while an attack is
            // under way.
            _body.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            // Zero damage from these two weapons while idle; Update sets both to 1 when an attack
            // starts and back to 0 after shooting.
            damageChart.Add(damageID.LASERTRIDENT, 0);
            damageChart.Add(damageID.STARCRASH, 0);
        }
        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }
        public override void Update(GameTime gameTime)
        {
            // Deactivate runs first and may call Remove() when the player is beyond
            // distanceDeActivate; the rest of the frame still runs afterwards.
            Deactivate(null);
            base.Update(gameTime);
            // While MoveUp() returns true, the rest of the frame is skipped, including attacks and
            // MakeDamage.
            if (MoveUp())
            {
                return;
            }
            if (_life <= 0)
            {
                Kill();
            }
            // Extra downward pull of 6.5 per frame, applied only while the character controller
            // finds no support under it.
            if (!_body.SupportFinder.HasSupport)
            {
                _body.Body.LinearVelocity -= AdditionalGravity;
            }
            if (_elapsedTime > 0)
            {
                // Timers advance by frame milliseconds scaled by Globals.speedPlayer, so they
                // speed up or slow down with that factor.
                _elapsedTime -= gameTime.ElapsedGameTime.Milliseconds * MM25D.Globals.speedPlayer;
            }
            // An attack starts only when all four conditions hold: the player is within 50, the
            // state is IDLE, the cooldown is spent and no wind-up is already running.
            if (DistanceToClosestPlayer() < DISTANCETOACTIVATE && state == NeoMetallState.IDLE && _elapsedTime <= 0 && !attack)
            {
                _body.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
                damageChart[damageID.LASERTRIDENT] = 1;
                damageChart[damageID.STARCRASH] = 1;
                dir = false;
                _elapsed = ShootingTime;
                attack = true;
                // dir becomes true when the player is at greater or equal X on the normal plane,
                // or at lower or equal Z on the depth plane; for example, the enemy at X 10 and
                // the player at X 30 gives dir true.
                if (CurrentIgnoredAxisISZ())
                {
                    if (_body.Position.X <= ClosestPlayer().Robot.Sprite.Body.Position.X)
                    {
                        dir = !dir;
                    }

                }
                else
                {

                    if (_body.Position.Z >= ClosestPlayer().Robot.Sprite.Body.Position.Z)
                    {
                        dir = !dir;
                    }

                }
                // MirrorHz ends up as dir XOR InvertMovement(); for example, dir true and not
                // inverted gives MirrorHz true.
                if (dir)
                {
                    if (InvertMovement())
                    {

                        _sprite.MirrorHz = false;
                    }
                    else
                    {
                        _sprite.MirrorHz = true;
                    }
                }
                else
                {
                    if (InvertMovement())
                    {

                        _sprite.MirrorHz = true;
                    }
                    else
                    {
                        _sprite.MirrorHz = false;
                    }
                }
            }
            // Wind-up phase: the Attack animation plays and _elapsed counts down, and until it
            // drops below zero the method returns here; at 16 ms per frame and speedPlayer 1, the
            // 300 wind-up fires on the 19th frame.
            if (state == NeoMetallState.IDLE && attack)
            {
                _sprite.setAnimationSequence("Attack", false);
                _elapsed -= gameTime.ElapsedGameTime.Milliseconds * MM25D.Globals.speedPlayer;
                if (_elapsed < 0)
                {
                    // Firing moves to SHOOTING and starts the 400 post-shot window in
                    // _elapsedTime.
                    _elapsedTime = postShootingTime;
                    state = NeoMetallState.SHOOTING;
                    // All three projectiles start 4.5 units above the body centre.
                    Vector3 shootingOffset = new Vector3(0, 4.5f, 0);
                    attack = false;
                    var m = new NeoMetallProjectile(_sprite.Body.Position + shootingOffset, 0, Sprite.RotateZ, this);
                    var m2 = new NeoMetallProjectile(_sprite.Body.Position + shootingOffset, 0, Sprite.RotateZ, this);
                    var m3 = new NeoMetallProjectile(_sprite.Body.Position + shootingOffset, 0, Sprite.RotateZ, this);
                    AudioPlayer.PlaySfx("sniperarmor_shoot");
                    float factor = 1f;
                    // Shots travel along +Camera.Right(this) when MirrorHz and Sprite.Invert
                    // differ and along -Camera.Right(this) when they match; m keeps that
                    // direction, while m2 and m3 have +factor and -factor added to its Y.
                    if (Sprite.MirrorHz)
                    {
                        if (Sprite.Invert)
                        {
                            m.Shoot(_sprite.Body.Position + shootingOffset, -MM25DGame.Instance.Camera.Right(this));
                            m2.Shoot(_sprite.Body.Position + shootingOffset, -MM25DGame.Instance.Camera.Right(this) + new Vector3(0, factor, 0));
                            m3.Shoot(_sprite.Body.Position + shootingOffset, -MM25DGame.Instance.Camera.Right(this) + new Vector3(0, -factor * 1, 0));

                        }
                        else
                        {
                            m.Shoot(_sprite.Body.Position + shootingOffset, MM25DGame.Instance.Camera.Right(this));
                            m2.Shoot(_sprite.Body.Position + shootingOffset, MM25DGame.Instance.Camera.Right(this) + new Vector3(0, factor, 0));
                            m3.Shoot(_sprite.Body.Position + shootingOffset, MM25DGame.Instance.Camera.Right(this) + new Vector3(0, -factor * 1, 0));
                        }
                    }
                    else
                    {
                        if (Sprite.Invert)
                        {
                            m.Shoot(_sprite.Body.Position + shootingOffset, MM25DGame.Instance.Camera.Right(this));
                            m2.Shoot(_sprite.Body.Position + shootingOffset, MM25DGame.Instance.Camera.Right(this) + new Vector3(0, factor, 0));
                            m3.Shoot(_sprite.Body.Position + shootingOffset, MM25DGame.Instance.Camera.Right(this) + new Vector3(0, -factor * 1, 0));
                        }
                        else
                        {
                            m.Shoot(_sprite.Body.Position + shootingOffset, -MM25DGame.Instance.Camera.Right(this));
                            m2.Shoot(_sprite.Body.Position + shootingOffset, -MM25DGame.Instance.Camera.Right(this) + new Vector3(0, factor, 0));
                            m3.Shoot(_sprite.Body.Position + shootingOffset, -MM25DGame.Instance.Camera.Right(this) + new Vector3(0, -factor * 1, 0));
                        }
                    }
                }
                else
                {
                    return;
                }
            }
            // Once the post-shot window has run down, the enemy hides again with the idle
            // animation, the invincible group, zero damage from the two weapons and a fresh 1100
            // cooldown.
            if (state == NeoMetallState.SHOOTING && _elapsedTime <= 0)
            {
                state = NeoMetallState.IDLE;
                _elapsedTime = IdleTime;
                _sprite.setAnimationSequence("Idle", false);
                _body.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
                damageChart[damageID.LASERTRIDENT] = 0;
                damageChart[damageID.STARCRASH] = 0;

            }
            // Contact damage is dealt on every frame that reaches here, which excludes frames
            // ended early by MoveUp() or the wind-up.
            MakeDamage();
        }

        public override float TakeDamage(damageID did, float damage)
        {
            // A TORNADOSHOT deals no damage; it stops the body, shifts the sprite offset and sets
            // IsGoingUp instead.
            if (did == damageID.TORNADOSHOT)
            {
                Sprite.CenterOffsetY = 42;
                Sprite.Body.LinearVelocity = Vector3.Zero;
                IsGoingUp = true;
                return 0;
            }
            return base.TakeDamage(did, damage);
        }

        public override void Kill()
        {
            // The drop is spawned at the body position before base.Kill() runs.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }
    }
}
