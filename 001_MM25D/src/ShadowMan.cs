/*
 * Drives a ProtoMan-derived character that hurts players on contact. The constructor fixes its
 * movement, shooting and damage numbers. Init builds its character controller, sprite, plane
 * joint, damage multipliers and weapon, and registers it as a game component. Update runs once per
 * frame in a fixed order: death check, contact damage, extra gravity, slide cancelling,
 * invulnerability blinking, a chain of teleport states that return early, then landing, shooting
 * and slide-target handling. TakeDamage and Update share the invulnerability timer _invSoFar, and
 * TakeDamage also feeds the global achievement flags when life reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using MM25DContentLibBase;
namespace MM25D
{
    public class ShadowMan : ProtoMan
    {
        /// <summary>
        /// Point in the X/Z plane that a slide heads for. Update measures from it to the body
        /// position with the body's Y forced to 0, so a nonzero Y here adds to every distance.
        /// </summary>
        public Vector3 slideTarget = new Vector3 ();
        /// <summary>
        /// Set once a slide comes within 5 units of slideTarget. After that, drifting more than 10
        /// units away ends the slide, and every slide cancel in Update clears it.
        /// </summary>
        bool InTheSlideTargetZone;

        /// <summary>
        /// Latest hurt effect created by TakeDamage. Update moves its first sprite onto the body
        /// each frame, so the effect follows the character.
        /// </summary>
        ExplosionEffect e;
        /// <summary>
        /// Stays true until any hit other than MEGABUSTER or PROTOBUSTER lands. On death it is
        /// copied into the buster-only achievement flag.
        /// </summary>
        bool justbuster = true;

        public ShadowMan()
        {
            // Update subtracts this from the linear velocity every frame, so Y velocity loses 10
            // per frame on top of normal physics.
            AdditionalGravity = new Vector3(0, 10, 0);
            damageID = damageID.SHADOWMAN;
            damageVal = 4;
            SlidingSpeed = 162.5f;
            PreWalkSpeed = 48;
            _shootTimeAnim = 800;
            _shootTimeShotPressed = 950;
            _shootTimeAirAnim = 999;
            _life = 1;
            _walkingSpeed = 20f;
            _invTime = 500f;
            JumpSpeed = 160f;
            // The loaded energy bar texture is replaced by a copy recolored through a two-entry
            // color map.
            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            Dictionary<Color, Color> colorDic = new Dictionary<Color, Color>();
            colorDic.Add(new Color(255, 0, 0), new Color(21, 95, 217));
            colorDic.Add(new Color(255, 255, 255), new Color(255, 255, 255));
            _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, colorDic);
        }

        public override void Update(GameTime gameTime)
        {
            // Once life is at or below zero, the next Update only calls Kill and returns, so
            // nothing else runs that frame.
            if (_life <= 0)
            {
                Kill();
                return;
            }

            _weapon.UpdateByOwner(this, gameTime);//weapon
            //collider-damage---------------------------------
            foreach (var pair in NewBody.Body.CollisionInformation.Pairs)//chequea si ocurrio una colision	
            {//si se colisiono con jugador
                // Only pairs where either side is in the Player collision group matter; all other
                // overlaps are skipped.
                if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) &&
                    !pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                    continue;
                else
                {
                    Collidable entity = (pair.BroadPhaseOverlap.EntryA == NewBody.Body.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB) as Collidable;
                    // The side of the pair that is not this body is the touched entity. Its tag is
                    // matched against each player's body tag to find which player was hit.
                    EntityCollidable physicsEntity = (pair.BroadPhaseOverlap.EntryA == NewBody.Body.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable as EntityCollidable;
                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {
                        if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(physicsEntity.Entity.Tag))
                        {
                            // Contact deals 4 normally and 6 while sliding. The call repeats on
                            // every frame the pair still exists.
                            if (state != EnemyStates.Sliding)
                                MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID.SHADOWMAN, 4);
                            else
                                MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID.SHADOWMAN, 6);
                        }
                    }
                }
            }

            NewBody.Body.LinearVelocity = NewBody.Body.LinearVelocity - AdditionalGravity;

            #region sliding
            // Leaving the ground while idle, sliding or jumping switches to Jump, unless the
            // controller is crouching.
            if (state == EnemyStates.Idle || state == EnemyStates.Sliding || state == EnemyStates.Jump)
                if (!IsOnGround() && _newbody.StanceManager.CurrentStance != Stance.Crouching)
                    State = EnemyStates.Jump;
            // canceling shit
            if (state == EnemyStates.Sliding && _newbody.StanceManager.CurrentStance == Stance.Standing)
            {
                InTheSlideTargetZone = false;
                CancelSlide();
            }
            // The mirror flag, flipped when InvertMovement is on, picks camera right or its
            // negative as the facing. A wall within 5 units that way stops the slide.
            if (state == EnemyStates.Sliding && _newbody.rayCastLowerWall(5, ((InvertMovement() ? !_sprite.MirrorHz : _sprite.MirrorHz) ? MM25DGame.Instance.Camera.Right(this) : -MM25DGame.Instance.Camera.Right(this)), true))
            { CancelSlide(); InTheSlideTargetZone = false; }

            #endregion

            #region weapon management - sprite
            //animation
            if (_weapon != null)
                _sprite.CurrentSet = _weapon.SpriteSetID;

            else
                _sprite.CurrentSet = 0;
            #endregion

            #region invulnerability management
            // While the invulnerability timer runs, the sprite toggles visibility every frame to
            // blink. When the timer expires the sprite is forced visible, so it never ends hidden.
            if (_invSoFar > 0)
            {
                _invSoFar -= gameTime.ElapsedGameTime.Milliseconds;
                if (_invSoFar <= 0)
                    Sprite.toDraw = true;

                else
                    Sprite.toDraw = !Sprite.toDraw;
            }
            #endregion

            if (e != null)
                e.GetSprites()[0].Body.Position = NewBody.Body.Position;

            // During teleport-in nothing else runs while the body falls. Touching ground switches
            // to TeleportL and ends the frame.
            if (state == EnemyStates.Teleport && !_newbody.isTouchingGround())
                return;
            if (state == EnemyStates.Teleport && _newbody.isTouchingGround())
            {
                this.State = EnemyStates.TeleportL;
                return;
            }

            // Plays the materialize sound on each frame that TeleportL sees an empty animation
            // sequence name.
            if (state == EnemyStates.TeleportL && Sprite.GetAnimSequence().Equals(""))
            {
                AudioPlayer.PlaySfx("player_materialize");
            }


            // Teleport-out starts at frame 2 of TeleportOutStart, playing the sound and switching
            // to TeleportOut.
            if (state == EnemyStates.TeleportOutStart && Sprite.currentFrame == 2)
            {
                AudioPlayer.PlaySfx("player_materialize");
                this.State = EnemyStates.TeleportOut;
            }
            if (state == EnemyStates.TeleportOut)
            {
                // Once the sprite is off screen, an end-of-level fade popup is pushed a single
                // time, guarded by finishedlevel. This only happens while a StageScreen is on top;
                // otherwise the method returns before the collision and velocity changes below.
                if (!Sprite.Onscreen && !finishedlevel)
                {
                    if (!(MM25DGame.ScreenManager.Peek() is StageScreen))
                        return;
                    FadeToBlackPopUp fade = new FadeToBlackPopUp(USE.ENDOFLEVEL);
                    MM25DGame.ScreenManager.AddScreen(fade);
                    finishedlevel = true;
                }
                // Broad-phase collision is turned off and the body is pushed straight up at 200
                // every frame, so it passes through geometry while leaving.
                NewBody.Body.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase;
                NewBody.Body.LinearVelocity = new Vector3(0, 200, 0);
                return;
            }

            // No movement, shooting or slide logic runs during TeleportL.
            if (state == EnemyStates.TeleportL)
                return;

            if (!_newbody.isTouchingGround() && State != EnemyStates.Idle)
            {
                // An airborne slide returns here, so the shooting timer and slide-target checks
                // below pause until the body is grounded again.
                if (this.State == EnemyStates.Sliding)
                    return;//when do not continue jumping when sliding.
                if (this.State != EnemyStates.Jump
                    && this.State != EnemyStates.Ladder
                    && !Attacking)
                    this.State = EnemyStates.Jump;
            }
            // Landing from Jump resets the shoot timer and pressedagain, and returns to Idle.
            if (this.State == EnemyStates.Jump && _newbody.isTouchingGround())
            {
                _shootTimeSoFar = 0f;
                this.State = EnemyStates.Idle;
                pressedagain = false;
            }

            #region weapon management
            if (_weapon != null)
                _weapon.UpdateByOwner(this, gameTime);

            #region shooting
            // A fresh shoot press while Attacking fires once. It then writes the state field
            // directly, bypassing the State setter.
            if (Attacking && justpressedShoot)
            {
                shoot(false);
                state = EnemyStates.Idle;
            }



            if (Attacking)
            {
                _shootTimeSoFar -= gameTime.ElapsedGameTime.Milliseconds;
                // When the shot is not held, the attack ends early. The cutoff is
                // _shootTimeShotPressed - _shootTimeAnim = 950 - 800 = 150, so Attacking clears
                // once the timer drops to 150. If _shotpressed is set, it runs until the timer
                // reaches 0.
                if ((_shootTimeSoFar <= _shootTimeShotPressed - _shootTimeAnim && !_shotpressed) || _shootTimeSoFar <= 0)
                {
                    Attacking = false;
                }
            }
            #endregion

            #endregion

            #region sprite management - 3d constraint
            //Z-constraint
            if (MM25DGame.Instance.Camera.Right(this).Z != 0)
                Sprite.enableYZConstraint();
            else
                Sprite.enableXYConstraint();
            #endregion


            #region sliding
            if (state == EnemyStates.Sliding)
            {
                // Distance uses the body's X and Z with Y zeroed. Coming within 5 units arms the
                // zone flag.
                if (Vector3.Distance(slideTarget, new Vector3(NewBody.Body.Position.X, 0, NewBody.Body.Position.Z)) < 5)
                    InTheSlideTargetZone = true;
                // After the flag is armed, moving beyond 10 units means the target was passed.
                // Standing is requested, and velocity is zeroed only when CancelSlide reports
                // success.
                if (Vector3.Distance(slideTarget, new Vector3(NewBody.Body.Position.X, 0, NewBody.Body.Position.Z)) > 10 && InTheSlideTargetZone) // error check.. more right rule
                {
                    InTheSlideTargetZone = false;
                    _newbody.StanceManager.DesiredStance = Stance.Standing;// auto cancels
                    if (CancelSlide())//if the stance complies, update it man
                        NewBody.Body.LinearVelocity = Vector3.Zero;
                }

                // A second, longer wall probe of 15 units ahead also ends the slide.
                if (_newbody.rayCastLowerWall(15, ((InvertMovement() ? !_sprite.MirrorHz : _sprite.MirrorHz) ?
                    MM25DGame.Instance.Camera.Right(this) : -MM25DGame.Instance.Camera.Right(this)), true))
                { InTheSlideTargetZone = false; CancelSlide(); }
            }
            #endregion

            if (state == EnemyStates.Ladder)
                Ladder();
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            _className = "ShadowMan";
            _life = 28;
            Vector3 initialpos = Vector3.Zero;
            // Only SpawnableParameters_Player supplies a position; any other parameter type spawns
            // at the origin.
            if (parameters is SpawnableParameters_Player)
                initialpos = (parameters as SpawnableParameters_Player).Position;

            // The controller goes into the NCEnemies group and into the physics system before the
            // sprite is built on its body.
            _newbody = new CharacterController(initialpos, 15, 8, 4.5f, 1, 40, CollisionDefinitions.CollisionGroups.NCEnemies, this);
            _newbody.JumpSpeed = JumpSpeed;//initialize it
            MM25DGame.Instance.PhysicsSystem.Add(_newbody);

            // TakeDamage multiplies incoming damage by these per-weapon factors. Weapons not
            // listed use a factor of 1.
            damageChart.Add(damageID.SEARCHSNAKE, 3.5f);
            damageChart.Add(damageID.LASERTRIDENT, 0.5f);
            damageChart.Add(damageID.PHARAOHSHOTS, 1);
            damageChart.Add(damageID.PHARAOHSHOTM, 0.5f);
            damageChart.Add(damageID.PHARAOHSHOTL, 0.32f);
            damageChart.Add(damageID.QUICKBOOMERANG, 1);
            damageChart.Add(damageID.SHADOWBLADE, 1);
            damageChart.Add(damageID.STARCRASH, 1);
            damageChart.Add(damageID.TIMEBUSTER, 1);
            damageChart.Add(damageID.TORNADOSHOT, 0.25f);

            _sprite = new SpriteObject(_newbody.Body);
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.CurrentSet = 0;
            _sprite.CenterOffsetY = -36.5f;
            _sprite.TextureResizeFactor = 0.3f;

            //what a hacky way man......
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            // The tag type is PlayerRobot while the collision group, set next, is NCEnemies.
            tag.Type = EntityTag.EntityType.PlayerRobot;
            _newbody.Body.Tag = tag;
            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _newbody.Body.Position = initialpos;
            // Starting in Teleport makes Update hold the character in its teleport-in fall until
            // it lands.
            State = EnemyStates.Teleport;
            _sprite.setAnimationSequence("Teleport");

            //physics

            popjZ = new PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position, new Vector3(0, 0, 1), _newbody.Body.Position);
            // The joint pins the body to the plane through its spawn point with normal Z, which
            // keeps its Z fixed.
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            SetAxis(Orientation.HORIZONTAL);

            _weapons.Add(new ShadowShadowBladeBuster(false));
            Weapon = _weapons[0];

            // Time slow and time stop do not affect this character, its sprite or its body.
            AffectedByTimeSlow = false;
            _sprite.AffectedByTimeMan = false;
            NewBody.AffectedByTimeStop = false;
            MM25DGame.Instance.Components.Add(this);

        }

        public override float TakeDamage(damageID did, float damage)
        {
            // Hits are ignored, returning -1, while a fade popup is on top or during teleport-in.
            // These returns come before the invulnerability timer is set.
            if (MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp)
                return -1;
            if (state == EnemyStates.Teleport || state == EnemyStates.TeleportL)
                return -1;
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
            {
                damage *= 1;
            }
            // During invulnerability further hits return -1. Each accepted hit restarts the timer
            // at _invTime, which is 500 ms.
            if (_invSoFar > 0)
                return -1;

            _invSoFar = _invTime;
            float modifier;
            if (!damageChart.ContainsKey(did))
                modifier = 1;
            else
            {

                modifier = damageChart[did];
            }
            // Damage is scaled and then rounded up. For example, damage 2 from TORNADOSHOT (0.25)
            // gives ceil(0.5) = 1, and damage 3 from LASERTRIDENT (0.5) gives ceil(1.5) = 2. Any
            // positive scaled damage costs at least 1.
            int newLife = (int)Math.Ceiling(damage * modifier);
            // The clamp keeps life between 0 and its old value, so a negative result never raises
            // it.
            _life = MathHelper.Clamp(_life - (float)newLife, 0, _life);

            if (did != damageID.MEGABUSTER && did != damageID.PROTOBUSTER)
                justbuster = false;


            if (_life > 0)
            {
                AudioPlayer.PlaySfx("player_hurt");
                e = new ExplosionEffect(NewBody.Body.Position, ExplosionEffect.ExplosionType.RobotHurt, GetOrientation());
            }
            else
            {
                // On death the buster-only flag takes justbuster unless it is already true, and
                // the one-shot flag is set. Each achievement notice then depends on its Globals
                // check.
                if (!Globals.busteronly[0])
                    Globals.busteronly[0] = justbuster;
                if (Globals.BusterOnly())
                    AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.BUSTERONLY);

                if (!Globals.oneshotman[0])
                    Globals.oneshotman[0] = true;
                if (Globals.OneShotMan())
                {
                    AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.ONESHOTMAN);
                }
            }
            // Returns the remaining life, or -1 when the hit was ignored.
            return _life;
        }

        public override void Kill()
        {
            // Death shows a player-style explosion and sound, then removes the character.
            ExplosionEffect explo = new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionPlayer, GetOrientation(), 0);
            AudioPlayer.PlaySfx("player_die");
            Remove();
        }
    }
}
