/*
 * SnakeMan is a boss that reuses the ProtoMan movement and state machine but sits in the NCEnemies
 * collision group and hurts players on touch. Init must run first: it builds the character
 * controller, sprite palettes, damage chart and weapon, then registers with the physics system and
 * the game's components. Update first deals contact damage and checks for death. It then runs
 * teleport-in, idle, jump, slide, shooting and ladder logic, and returns early in the states that
 * must freeze everything after them. TakeDamage turns incoming hits into life loss through the
 * damage chart and an invincibility window, and on the killing hit updates the achievement flags
 * at index 3. Kill then shows the death explosion and removes the boss.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.MathExtensions;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using MM25DContentLibBase;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using System.Xml.Serialization;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Collidables.MobileCollidables;
#endregion

namespace MM25D
{
    public class SnakeMan : ProtoMan
    { 
        /// <summary>
        /// Holds the latest hurt explosion created in TakeDamage; Update moves its first sprite to
        /// the body's position so the effect follows the boss.
        /// </summary>
        ExplosionEffect e;
        /// <summary>
        /// Starts true and is cleared by any hit whose id is neither MEGABUSTER nor PROTOBUSTER; on
        /// the killing hit it is copied into Globals.busteronly[3] unless that flag is already set.
        /// </summary>
        bool justbuster=true;
        public SnakeMan()
        {
            damageID = damageID.SNAKEMAN;
            damageVal = 6f;
            _invTime=500;
            // Update subtracts this from LinearVelocity every frame, so the body loses 6.5 units
            // of upward speed per frame on top of the physics gravity.
            AdditionalGravity = new Vector3(0f,6.5f,0f);
            JumpSpeed = 150;
            PreWalkSpeed = 48;
            _shootTimeAnim = 950;
            _shootTimeShotPressed = 950;
            _shootTimeAirAnim = 999;
            // Init later overwrites this with 28.
            _life = 1;
            _walkingSpeed = 45;
            _invTime = 500;

            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            Dictionary<Color, Color> _paletteSwap = new Dictionary<Color, Color>();
            // Recolors the health bar: pure red pixels become green (136, 216, 0) and white pixels
            // stay white.
            _paletteSwap.Add(new Color(255, 0, 0), new Color(136, 216, 0));
            _paletteSwap.Add(new Color(255, 255, 255), new Color(255, 255, 255));
            _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, _paletteSwap);
        }
        public override void Update(GameTime gameTime)
        {

            
            base.gt = gameTime;
            

            // This call has no null check, so Init must have assigned a weapon before the first
            // Update.
            _weapon.UpdateByOwner(this, gameTime);

            // Contact damage: a pair is skipped when neither entry is in the Player group, or when
            // it has no contacts yet.
            foreach (CollidablePairHandler cph in NewBody.Body.CollisionInformation.Pairs)
            {
                if (!cph.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                    if (!cph.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                    {
                        continue;
                    }
                if (cph.Contacts.Count==0)
                {
                    continue;
                }

                Collidable c = (cph.BroadPhaseOverlap.EntryA == NewBody.Body.CollisionInformation ? cph.BroadPhaseOverlap.EntryA : cph.BroadPhaseOverlap.EntryB) as Collidable;
                // ec is whichever side of the pair is not the boss's own collidable.
                EntityCollidable ec = ((cph.BroadPhaseOverlap.EntryA == NewBody.Body.CollisionInformation ? cph.BroadPhaseOverlap.EntryB : cph.BroadPhaseOverlap.EntryA) as Collidable) as EntityCollidable;
                
                // A player is hurt only when its robot's body Tag equals the touching entity's
                // Tag, so each matching player takes 6 SNAKEMAN damage per frame of contact.
                for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                {
                    if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(ec.Entity.Tag))
                    {
                        MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID.SNAKEMAN, 6);
                    }
                }

            }

            // The death check comes right after contact damage, and the return keeps a dead boss
            // from running any more state logic.
            if (_life <= 0)
            {
                Kill();
                return;
            }

            if (e != null)
                e.GetSprites()[0].Body.Position = NewBody.Body.Position;

            //Redo the gravitation correctly
            NewBody.Body.LinearVelocity -= AdditionalGravity;

            // A slide ends when the body leaves the ground, when the stance is back to Standing,
            // or when a lower wall is detected 15 units ahead.
            if (state == EnemyStates.Sliding && !IsOnGround())
            {
                CancelSlide();
            }
            if (state == EnemyStates.Idle || state == EnemyStates.Sliding || (state == EnemyStates.Jump))
            {
                if (!IsOnGround() && base._newbody.StanceManager.CurrentStance != Stance.Crouching)
                {
                    State = EnemyStates.Jump;
                }
            }
            if (state == EnemyStates.Sliding && _newbody.StanceManager.CurrentStance == Stance.Standing)
            {
                CancelSlide();
            }

            if (state == EnemyStates.Sliding)
            {
                // Facing comes from MirrorHz, flipped when InvertMovement() is true, and selects
                // either the camera's right vector or its negation as the ray direction.
                if (_newbody.rayCastLowerWall(15, (InvertMovement() ? !_sprite.MirrorHz : _sprite.MirrorHz) ? MM25DGame.Instance.Camera.Right(this) : -MM25DGame.Instance.Camera.Right(this), true))
                {
                    CancelSlide();
                }
            }

            if (_weapon != null)
            {
                _sprite.CurrentSet = _weapon.SpriteSetID;
            }
            else
            {
                _sprite.CurrentSet = 0;
            }

            // Invincibility blink: the countdown drops by the elapsed milliseconds and toggles
            // visibility every frame while positive. With 500 ms and 16 ms frames that is about 31
            // toggles, and the sprite is forced visible once it reaches zero or below.
            if (_invSoFar > 0)
            {
                _invSoFar -= gameTime.ElapsedGameTime.Milliseconds;
                if (_invSoFar <= 0)
                    Sprite.toDraw = true;
                else
                    Sprite.toDraw = !Sprite.toDraw;
            }
            if (e != null)
                e.GetSprites()[0].Body.Position = NewBody.Body.Position;
            // While falling in during Teleport nothing else runs; touching the ground switches to
            // TeleportL for the landing animation.
            if (state == EnemyStates.Teleport && !_newbody.isTouchingGround())
            {
                return;
            }
            if (state == EnemyStates.Teleport && _newbody.isTouchingGround())
            {
                State = EnemyStates.TeleportL;
                return;
            }
            // The sound plays while the animation sequence name is still empty; once TotalElapsed
            // exceeds 3 the field state is set straight to Idle, bypassing the State property.
            if (state == EnemyStates.TeleportL && Sprite.GetAnimSequence().Equals(""))
            {
                AudioPlayer.PlaySfx("player_materialize");
            }
            else if (state == EnemyStates.TeleportL && Sprite.TotalElapsed() > 3)
            {
                state = EnemyStates.Idle;
            }
            // The exit sound and the switch to TeleportOut happen when frame 2 of the
            // TeleportOutStart animation is shown.
            if (state == EnemyStates.TeleportOutStart && Sprite.currentFrame == 2)
            {
                AudioPlayer.PlaySfx("player_materialize");
                State = EnemyStates.TeleportOut;
            }
            if (state == EnemyStates.TeleportOut)
            {
                // The finishedlevel flag makes the end-of-level fade be pushed only once, and only
                // when a StageScreen is on top of the screen stack.
                if (!Sprite.Onscreen && !finishedlevel)
                {
                    if (!(MM25DGame.ScreenManager.Peek() is StageScreen))
                        return;
                    FadeToBlackPopUp fade = new FadeToBlackPopUp(USE.ENDOFLEVEL);
                    MM25DGame.ScreenManager.AddScreen(fade,null);
                    finishedlevel = true;

                }
                // Turning off broad phase stops all collisions, and the 200 upward speed is
                // reapplied each frame so the body keeps rising off screen.
                NewBody.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                NewBody.Body.LinearVelocity = new Vector3(0, 200, 0);
                return;

            }

            if (state == EnemyStates.TeleportL)
            {
                return;
            }

            // Walking off a ledge mid-slide first tries CancelSlide; only if that succeeds does
            // the boss stand up, move to the stance manager's new position and become Jump.
            if (!_newbody.isTouchingGround() && State != EnemyStates.Dash)
                if (State == EnemyStates.Sliding)
                {
                    if (!CancelSlide())
                        return;
                    State = EnemyStates.Jump;
                    _newbody.StanceManager.DesiredStance = Stance.Standing;
                    Vector3 newPosition;
                    if (_newbody.StanceManager.UpdateStance(out newPosition))
                    {
                        //Add it to the character's position directly.
                        //This is an example of manually controlling a character's position
                        //instead of relying on the ability of the character controller to achieve it automatically using
                        //locomotion forces.
                        _newbody.Body.Position = newPosition;
                    }

                }
                else if (State != EnemyStates.Jump && State != EnemyStates.Ladder)
                    State = EnemyStates.Jump;
                    

            // On landing the shoot timer is reset and the boss goes Idle. Inherited sideways speed
            // is kept only if the support is an active Raft or a Robot that is itself carrying
            // extra speed; otherwise it is zeroed.
            if (State == EnemyStates.Jump && _newbody.isTouchingGround())
            {
                _shootTimeSoFar = 0;
                State = EnemyStates.Idle;
                if (NewBody.SupportFinder.SupportData.HasValue)
                {
                    bool keepSpeed = false;
                    if (NewBody.SupportFinder.SupportData.Value.Entity != null)
                    {
                        if (NewBody.SupportFinder.SupportData.Value.Entity.Tag is EntityTag)
                        {
                            Raft r = (NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Owner as Raft;
                            Robot o = ((NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Owner as Robot);
                            if ((r != null && r.IsActive()) || (o!=null && o._aditionalLinearSpeed!=Vector3.Zero))
                                keepSpeed = true;

                        }
                    }
                    if (!keepSpeed)
                        AditionalLinearSpeed = Vector3.Zero;
                }
                pressedagain = false;
                
            }

            if (_weapon != null)
            {
                _weapon.UpdateByOwner(this, gameTime);
            }

            if (Attacking && justpressedShoot)
                shoot(false);
            if (Attacking)
            {
                // Attacking ends when the timer reaches _shootTimeShotPressed - _shootTimeAnim
                // while the shot is not held, or when it reaches 0. With both values at 950 the
                // first threshold is also 0, so the attack lasts 950 ms either way.
                _shootTimeSoFar -= gameTime.ElapsedGameTime.Milliseconds;
                if ((_shootTimeSoFar <= _shootTimeShotPressed - _shootTimeAnim && !_shotpressed) || _shootTimeSoFar <= 0)
                    Attacking = false;
            }

            // The sprite is constrained to the YZ plane when the camera's right vector has a Z
            // part, and to the XY plane otherwise.
            if (MM25DGame.Instance.Camera.Right(this).Z != 0)
                Sprite.enableYZConstraint();
            else
                Sprite.enableXYConstraint();

            if (State == EnemyStates.Sliding)
            {
                // Sliding lasts until _slidingsofar runs out; the body is stopped only if
                // CancelSlide succeeds.
                _slidingsofar -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (_slidingsofar <= 0)
                {
                    _newbody.StanceManager.DesiredStance = Stance.Standing;
                    Vector3 newPosition;
                    if (CancelSlide())
                        NewBody.Body.LinearVelocity = Vector3.Zero;
                }
            }

            if (State == EnemyStates.Ladder)
            {
                Ladder();
            }
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            _className = "SnakeMan";
            // The 28 set here replaces the 1 from the constructor.
            _life = 28;
            Vector3 pos = Vector3.Zero; 
            // Any parameters other than SpawnableParameters_Player leave the boss spawning at the
            // origin.
            if (parameters is SpawnableParameters_Player)
                pos = (parameters as SpawnableParameters_Player).Position;
            _newbody = new CharacterController(pos, 15, 8, 4.5f, 1, 40, CollisionDefinitions.CollisionGroups.NCEnemies, this);
            _newbody.JumpSpeed = JumpSpeed;
            MM25DGame.Instance.PhysicsSystem.Add(_newbody);
            // TakeDamage multiplies a hit by these factors and rounds up. For example, a 3-point
            // LASERTRIDENT hit becomes ceil(1.5) = 2, and a 3-point PHARAOHSHOTL hit becomes
            // ceil(0.96) = 1. Ids not listed use a factor of 1.
            damageChart.Add(damageID.TORNADOSHOT, 2);
            damageChart.Add(damageID.LASERTRIDENT, 0.5f);
            damageChart.Add(damageID.PHARAOHSHOTS, 1);
            damageChart.Add(damageID.PHARAOHSHOTM, 0.5f);
            damageChart.Add(damageID.PHARAOHSHOTL, 0.32f);
            damageChart.Add(damageID.QUICKBOOMERANG, 1f);
            damageChart.Add(damageID.SEARCHSNAKE, 1);
            damageChart.Add(damageID.SHADOWBLADE, 1);
            damageChart.Add(damageID.STARCRASH, 1);
            damageChart.Add(damageID.TIMEBUSTER, 1);
            _sprite = new SpriteObject(_newbody.Body);
            _sprite.CenterOffsetY = -36.5f;
            _sprite.TextureResizeFactor = .3f;

            // The contact-damage loop and the landing Raft or Robot lookups identify bodies
            // through this tag's Owner and equality.
            EntityTag entityTag = new EntityTag();
            entityTag.Owner = this;
            entityTag.Type = EntityTag.EntityType.PlayerRobot;
            _newbody.Body.Tag = entityTag;

            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _newbody.Body.Position = pos; 
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            // A point-on-plane joint with normal (0, 0, 1) through the spawn point keeps the
            // body's Z fixed at its spawn value.
            popjZ = new PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position, new Vector3(0, 0, 1), _newbody.Body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            SetAxis(Orientation.HORIZONTAL);
            // Starting in Teleport means Update does nothing but fall until the body touches the
            // ground.
            State = EnemyStates.Teleport;

            // Three color sets are created in order: purple and pink, dark green and white, then
            // pink and light pink. The same dictionary is reused, and its two keys are overwritten
            // through the indexer between calls.
            Dictionary<Color, Color> _currentPalleteSwap = new Dictionary<Color, Color>();
            _currentPalleteSwap.Add(new Color(0, 112, 236), new Color(191, 0, 191));
            _currentPalleteSwap.Add(new Color(56, 188, 255), new Color(255, 199, 255));
            _sprite.CreateTextures(_currentPalleteSwap);
            _currentPalleteSwap[new Color(0, 112, 236)] = new Color(0, 100, 0);
            _currentPalleteSwap[new Color(56, 188, 255)] = new Color(255, 255, 255);
            _sprite.CreateTextures(_currentPalleteSwap);
            _currentPalleteSwap[new Color(0, 112, 236)] = new Color(255, 119, 183);
            _currentPalleteSwap[new Color(56, 188, 255)] = new Color(255, 199, 255);
            _sprite.CreateTextures(_currentPalleteSwap);
            _weapons.Add(new SearchSnakeBuster(false));
            Weapon = _weapons[0];
            // The search-snake weapon is capped at 2 shots and set to consume no ammo.
            _weapons[0].setMaxShots(2);
            _weapons[0].AmmoConsumption = 0;
            AffectedByTimeSlow = false;                                  //Putting them here and not in base.Init so it doesn't conflict with other Robot Masters
            Sprite.AffectedByTimeMan = false;
            NewBody.AffectedByTimeStop = false;

            MM25DGame.Instance.Components.Add(this);

        }

        /// <summary>
        /// Returns -1 when the hit is ignored (teleporting, a fade on top of the screen stack, or
        /// still invincible); otherwise it returns the remaining life.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            //If the player is teleporting, simply do nothing.
            if (state == EnemyStates.Teleport || state == EnemyStates.TeleportL)
            {
                return -1;
            }
            //If it's dying, simply do nothing.
            if (MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp)
            {
                return -1;
            }

            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
            {
                damage *= 1;
            }
            if (_invSoFar > 0)
            {
                return -1;
            }
            float mul = 1;
            if (damageChart.ContainsKey(did))
            {
                mul = damageChart[did];
            }
            // Rounding up means any positive product costs at least 1 life, while a factor of 0
            // costs nothing.
            int trueDamage = (int)Math.Ceiling(damage * mul);

            // The clamp keeps life within 0 to its current value, so an overkill hit stops at 0
            // (for example 28 - 30 gives 0) and a negative product cannot heal.
            _life = MathHelper.Clamp(_life - trueDamage, 0, _life);
            if (did != damageID.MEGABUSTER && did != damageID.PROTOBUSTER)
            {
                justbuster = false;
            }

            // Every counted hit restarts the invincibility window, which Update then counts down
            // and blinks through.
            _invSoFar = _invTime;
            if (_life > 0)
            {
                e = new ExplosionEffect(NewBody.Body.Position, ExplosionEffect.ExplosionType.RobotHurt, GetOrientation());
                AudioPlayer.PlaySfx("player_hurt");
            }
            else
            {
                // Index 3 of both achievement flag arrays is updated here, before the Globals
                // checks that may show the notification.
                if (!Globals.busteronly[3])
                    Globals.busteronly[3] = justbuster;
                if (Globals.BusterOnly())
                    AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.BUSTERONLY);

                if (!Globals.oneshotman[3])
                    Globals.oneshotman[3] = true;
                if (Globals.OneShotMan())
                    AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.ONESHOTMAN);
            }
            return _life;
        }

        public override void Kill()
        {
            // The death explosion is placed at the sprite body's position before Remove is called.
            new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionPlayer, GetOrientation());
            AudioPlayer.PlaySfx("player_die");        
            Remove();


        }
    }
}
