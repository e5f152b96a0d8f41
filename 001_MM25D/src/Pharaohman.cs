/*
 * Drives a boss robot built on the player character class: it teleports in, runs its own per-frame
 * state machine for falling, landing, shooting and teleporting out, and scales incoming damage
 * through a per-weapon multiplier table. Init builds the physics body, sprite, palette variants
 * and weapon, and registers the robot as a game component so Update runs each frame. The State
 * setter picks the animation for each state, while Update once writes the state field directly to
 * change state without touching the animation. TakeDamage only lowers life and starts
 * invincibility; Update sees life at zero on the next frame and calls Kill.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using BEPUphysics.Entities;
using BEPUphysics.DataStructures;
using MM25DContentLibBase;
using BEPUphysics.UpdateableSystems;
using BEPUphysics.Materials;
using BEPUphysics.CollisionShapes.ConvexShapes;
using System.Collections;
using BEPUphysics.Constraints.TwoEntity.Joints;


namespace MM25D
{
    public class PharaohMan : ProtoMan
    {

        /// <summary>
        /// Set once an aerial projectile has been fired during the current jump and cleared on
        /// landing, so each jump fires at most one.
        /// </summary>
        bool shotAir=false;
        /// <summary>
        /// Most recent hurt explosion; Update moves its first sprite to the body position each
        /// frame so the effect follows the robot.
        /// </summary>
        ExplosionEffect hurtEffect;
        public override EnemyStates State
        {
            get
            {
                return state;
            }
            set
            {
                // oldstate keeps the previous state so the PreWalk case can tell it came from
                // Idle; gravity is re-enabled on every state change.
                oldstate = state;
                _newbody.ignoreGravity = false;
                state = value;
                switch (State)
                {
                    case EnemyStates.Hurt:
                        _sprite.CenterOffsetY = -36.5f;
                        _sprite.setAnimationSequence("Hurt");
                        break;
                    case EnemyStates.Idle:
                        _sprite.CenterOffsetY = -36.5f;
                        if(!Attacking)
                        _sprite.setAnimationSequence("Idle");
                        
                        break;
                    case EnemyStates.Jump:
                        // While crouching, the new Jump state is still stored but the animation is
                        // left unchanged, because this return comes after state was assigned.
                        if (_newbody.StanceManager.CurrentStance == Stance.Crouching)
                            return;
                        // The fall animation is used only when the set has one and the body is
                        // moving down (negative Y); otherwise Jump is used unless an attack or a
                        // backward jump animation is playing.
                        if (_sprite.AnimationSet.Animations.ContainsKey("Fall") && _sprite.Body.LinearVelocity.Y < 0)
                        {
                            _sprite.setAnimationSequence("Fall");
                        }
                        else if (!Attacking && !_sprite.GetAnimSequence().Equals("JumpBackward"))
                            _sprite.setAnimationSequence("Jump");
                        break;
                    case EnemyStates.Sliding:
                        _sprite.setAnimationSequence("Slide");
                        break;
                    case EnemyStates.PreWalk:
                        if (!Attacking)
                            _sprite.setAnimationSequence("Walk");
                        else if (Attacking && oldstate == EnemyStates.Idle)
                        {
                            // A robot that starts walking from Idle while shooting continues the
                            // matching run-and-shoot animation and carries over the elapsed time
                            // so the cycle doesn't restart; StandShoot1 or RunShoot1 map to
                            // RunShoot1, anything else to RunShoot2.
                            if (_sprite.GetAnimSequence().Equals("StandShoot1") || _sprite.GetAnimSequence().Equals("RunShoot1"))
                                _sprite.setAnimationSequence("RunShoot1", true, 3, _sprite._totalElapsed, 3);
                            else
                                _sprite.setAnimationSequence("RunShoot2", true, 3, _sprite._totalElapsed, 3);
                            // Re-entering the setter records PreWalk as oldstate and moves on to
                            // Walk, which has no case of its own, so the run-shoot animation
                            // stays.
                            State = EnemyStates.Walk;
                            
                            
                        }
                        break;
                    case EnemyStates.Teleport:
                        _sprite.setAnimationSequence("Teleport");
                        break;
                    case EnemyStates.TeleportOut:
                        _sprite.setAnimationSequence("Teleport");
                        // Broad-phase collision is switched off so the departing body passes
                        // through level geometry.
                        NewBody.Body.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase;
                        break;
                    case EnemyStates.TeleportL:
                    case EnemyStates.TeleportOutStart:
                        // Both the landing and the start of departure use the non-looping
                        // Materialize sequence.
                        _sprite.setAnimationSequence("Materialize", false, 0, 0f, -1, false);
                        break;
                }
            }
        }
        public PharaohMan()
            
            : base()
        {
            // AdditionalGravity is subtracted from the velocity on every Update, so Y speed drops
            // by 10 per frame on top of the physics gravity.
            _invTime = 500;
            
            AdditionalGravity = new Vector3(0, 10, 0);
            JumpSpeed = 200;
            PreWalkSpeed = 48;
            _shootTimeAnim = 950;
            _shootTimeShotPressed = 950;
            _shootTimeAirAnim = 999;
            _life = 1;
            damageID = MM25D.damageID.PHARAOHMAN;
            damageVal = 4;
            _walkingSpeed = 45;
            _invTime=500;

            // The health bar element is recolored by swapping pure red for orange, while white
            // maps to itself.
            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            Dictionary<Color, Color> swaps = new Dictionary<Color, Color>();
            swaps.Add(new Color(255, 0, 0), new Color(255, 165, 66));
            swaps.Add(new Color(255, 255, 255), new Color(255, 255, 255));
            _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, swaps);
            // Every Taketento and Battonton component is collected first and killed after the
            // loop, so no Kill runs while Components is being enumerated.
            ArrayList deletables = new ArrayList();
            foreach (GameComponent c in MM25DGame.Instance.Components)
            {
                if (c is Taketento)
                {
                    deletables.Add(c);
                }
                
                if (c is Battonton)
                {
                    deletables.Add(c);
                }
            }
            while (deletables.Count > 0)
            {
                (deletables[0] as Robot).Kill();
                deletables.RemoveAt(0);
            }
        }

        /// <summary>
        /// justbuster stays true only while every hit taken came from the Mega or Proto buster, and
        /// ownweapon stays true until a Star Crash hit lands; both feed the checks made on the
        /// killing hit.
        /// </summary>
        bool justbuster = true;
        bool ownweapon = true;
        public override void Update(GameTime gameTime)
        {
            // Weapon and contact damage are handled first, and a life at or below zero ends the
            // frame in Kill, which is how a lethal TakeDamage leads to removal.
            _weapon.UpdateByOwner(this, gameTime);
            MakeDamage();
            if (_life <= 0)
            {
                Kill();
                return;
            }
            if (hurtEffect != null)
                hurtEffect.GetSprites()[0].Body.Position = NewBody.Body.Position;
            // The extra downward pull is applied per frame and is not scaled by elapsed time.
            NewBody.Body.LinearVelocity -= AdditionalGravity;
            
            // Leaving the ground while idle, sliding or jumping switches to Jump so the fall
            // animation is chosen, unless the robot is crouching or attacking.
            if (state == EnemyStates.Idle || state == EnemyStates.Sliding || state == EnemyStates.Jump)
            {
                if (!IsOnGround() && _newbody.StanceManager.CurrentStance != Stance.Crouching && !Attacking)
                {
                    State = EnemyStates.Jump;


                }
            }
            if (_weapon != null)
                _sprite.CurrentSet = _weapon.SpriteSetID;
            else _sprite.CurrentSet = 0;
            // Invincibility counts down in milliseconds: the sprite toggles visibility each frame
            // to blink and is forced visible when the timer runs out, so 500 ms at 16 ms frames
            // gives about 31 frames of blinking.
            if (_invSoFar > 0)
            {
                _invSoFar -= gameTime.ElapsedGameTime.Milliseconds;
                
                if (_invSoFar <= 0)
                    Sprite.toDraw = true;
                else
                    Sprite.toDraw = !Sprite.toDraw;
                
            }
            if (hurtEffect != null)
                hurtEffect.GetSprites()[0].Body.Position = NewBody.Body.Position;
            // While teleporting in and still airborne, the rest of Update is skipped, so no
            // shooting or plane constraint runs until touchdown.
            if (state == EnemyStates.Teleport && !_newbody.isTouchingGround())
                return;
            // Touchdown switches to the Materialize state; an empty sequence name plays the sound,
            // and once the sprite's elapsed time passes 3 the state field is set to Idle directly,
            // bypassing the setter's animation change.
            if (state == EnemyStates.Teleport && _newbody.isTouchingGround())
                State = EnemyStates.TeleportL;
            else if (state == EnemyStates.TeleportL && Sprite.GetAnimSequence().Equals(""))
                AudioPlayer.PlaySfx("player_materialize");
            else if (state==EnemyStates.TeleportL && Sprite.TotalElapsed()>3)
            {
                state = EnemyStates.Idle;
            }
            // Departure waits for frame 2 of Materialize before launching.
            if (state == EnemyStates.TeleportOutStart && Sprite.currentFrame == 2)
            {
                AudioPlayer.PlaySfx("player_materialize");
                State = EnemyStates.TeleportOut;

            }
            if (state == EnemyStates.TeleportOut)
            {
                // The end-of-level fade is pushed once, only after the sprite leaves the screen
                // and only while a StageScreen is on top; finishedlevel stops it from being pushed
                // again.
                if (!Sprite.Onscreen && !finishedlevel)
                {
                    if (!(MM25DGame.ScreenManager.Peek() is StageScreen))
                        return;
                    FadeToBlackPopUp fadeOut = new FadeToBlackPopUp(USE.ENDOFLEVEL);
                    MM25DGame.ScreenManager.AddScreen(fadeOut,null);
                    finishedlevel = true;
                }
                NewBody.Body.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase;
                // Collisions stay off and the upward speed is reset to 200 every frame, then
                // Update stops, so nothing else can change the exit.
                NewBody.Body.LinearVelocity=new Vector3(0,200,0);
                
                return;
            }
            else if (state == EnemyStates.TeleportL)
                return;
            // Leaving the ground in any other state except Ladder starts a fall; a slide ends only
            // if CancelSlide allows it, otherwise the frame ends early, and on success the robot
            // stands up and the body moves to the position UpdateStance returns.
            if (!_newbody.isTouchingGround() && state!=EnemyStates.Jump)
            {
                if (state == EnemyStates.Sliding)
                {
                    if (!CancelSlide())
                        return;
                    State =  EnemyStates.Jump;
                   _newbody.StanceManager.DesiredStance=Stance.Standing;
                    Vector3 pos;
                    if (_newbody.StanceManager.UpdateStance(out pos))
                    {
                        _newbody.Body.Position = pos;
                    }
                }
                else if (state != EnemyStates.Jump  && state != EnemyStates.Ladder)
                {
                    State = EnemyStates.Jump;
                }
                
            }

            //only compare ground when falling(low velocity)
            if (state == EnemyStates.Jump && _newbody.isTouchingGround() && _newbody.Body.LinearVelocity.Y < 10)
            {
                // Landing counts only when vertical speed is under 10, so a body still moving up
                // past the ground is not treated as landed; landing resets the air shot and the
                // attack.
                shotAir = false;
                _shootTimeSoFar = 0;
                Attacking = false;
                State = EnemyStates.Idle;
                // Inherited platform speed is kept only on an active Raft or on a Robot that has
                // nonzero extra speed itself; any other support clears it, and without support
                // data it is left unchanged.
                if (NewBody.SupportFinder.SupportData.HasValue)
                {
					if (NewBody.SupportFinder.SupportData.GetValueOrDefault().Entity != null)
					{
						if (NewBody.SupportFinder.SupportData.GetValueOrDefault().Entity.Tag is EntityTag)
						{
							Raft r = (NewBody.SupportFinder.SupportData.GetValueOrDefault().Entity.Tag as EntityTag).Owner as Raft;
							Robot bt = (NewBody.SupportFinder.SupportData.GetValueOrDefault().Entity.Tag as EntityTag).Owner as Robot;
							if ((r != null && r.IsActive()) || (bt != null && bt._aditionalLinearSpeed != Vector3.Zero))
							{ 

							}
							else
							{
								AditionalLinearSpeed = Vector3.Zero;
							}
						}
						else
						{
							AditionalLinearSpeed = Vector3.Zero;
						}
					}
					else
					{
						AditionalLinearSpeed = Vector3.Zero;
					}
				}
				pressedagain = false;
			}
            if (_weapon != null)
                _weapon.UpdateByOwner(this, gameTime);
            if (Attacking)
            {
                // A fresh shoot press during an attack fires the base buster shot.
                if (justpressedShoot)
                {
                    shoot(false);
                }
            }
            if (Attacking)
            {
                // With both shoot times at 950, the first test reduces to the countdown reaching
                // zero, so either clause fires once _shootTimeSoFar <= 0; Shoot's 200 ms runs out
                // after about 13 frames of 16 ms.
                _shootTimeSoFar -= gameTime.ElapsedGameTime.Milliseconds;
                if ((_shootTimeSoFar <= _shootTimeShotPressed- _shootTimeAnim && !_shotpressed) || _shootTimeSoFar <= 0)
                {
                    // In the air a single projectile is spawned at the body and aimed at the
                    // nearest player's body position; its second argument says whether that
                    // player's ignored axis is not Z.
                    if (state == EnemyStates.Jump && !shotAir)
                    {
                        Robot closest = ClosestPlayer().Robot;
                        Vector3 spawnpos = Vector3.Zero;
                        if (CurrentIgnoredAxisISZ())
                        {
                            if (Sprite.MirrorHz)
                            {
                                spawnpos = new Vector3(0, 0, 0);
                            }
                            else
                            {
                                spawnpos = new Vector3(0,0, 0);
                            }
                        }
                        else
                            if (Sprite.MirrorHz)
                            {
                                spawnpos = new Vector3(0, 0, 0);
                            }
                            else
                            {
                                spawnpos = new Vector3(0, 0, 0);
                            }
                        PharaohManAirProjectile p = new PharaohManAirProjectile(Sprite.Body.Position + spawnpos, !closest.CurrentIgnoredAxisISZ());
                        p.Shoot(Sprite.Body.Position, (closest as ProtoMan).NewBody.Body.Position);
                        shotAir = true;
                    }
                    
                }
            }
            // The sprite is locked to the plane facing the camera: a camera right vector with a Z
            // part selects the YZ plane, otherwise XY.
            if (MM25DGame.Instance.Camera.Right(this).Z != 0)
                Sprite.enableYZConstraint();
            else
                Sprite.enableXYConstraint();
        }
        public override void Init(SpawnableParametersBase parameters)
        {
            // _className also selects this robot's animation set from Globals.AnimationSets
            // further down.
            _className = "PharaohMan";
            _life = 28;
            Vector3 pos = Vector3.Zero;
            if (parameters is SpawnableParameters_Player)
                pos = (parameters as SpawnableParameters_Player).Position;
            // Position is taken only from player-type spawn parameters; other parameter types
            // spawn the robot at the origin.
            _newbody = new CharacterController(pos, 15, 8f, 4.5f,1, 40, CollisionDefinitions.CollisionGroups.NCEnemies, this);


            _newbody.JumpSpeed = this.JumpSpeed;
           MM25DGame.Instance.PhysicsSystem.Add(_newbody);

           // Per-weapon damage multipliers, applied in TakeDamage before rounding up; weapons not
           // listed use 1.
           damageChart.Add(MM25D.damageID.STARCRASH, 3f);
           damageChart.Add(MM25D.damageID.LASERTRIDENT, .5f);    
           damageChart.Add(MM25D.damageID.PHARAOHSHOTS, 1f);     
           damageChart.Add(MM25D.damageID.PHARAOHSHOTM, .5f);     
           damageChart.Add(MM25D.damageID.PHARAOHSHOTL, .32f);     
           damageChart.Add(MM25D.damageID.QUICKBOOMERANG, 1f);    
           damageChart.Add(MM25D.damageID.SEARCHSNAKE, 1f);      
           damageChart.Add(MM25D.damageID.SHADOWBLADE, 1f);   
           damageChart.Add(MM25D.damageID.TIMEBUSTER, 1f);    
           damageChart.Add(MM25D.damageID.TORNADOSHOT, .25f);      
           
            _sprite = new SpriteObject(_newbody.Body);
            _sprite.CenterOffsetY = -36.5f;
            _sprite.TextureResizeFactor = .3f;

            //setting collisions and stuff
            EntityTag t = new EntityTag();
            // The tag lets code holding the body find this robot through its Tag, as the landing
            // code does for rafts and robots.
            t.Owner = this;
            t.Type = EntityTag.EntityType.PlayerRobot;


            _newbody.Body.Tag = t;
            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _newbody.Body.Position = pos;
            _sprite.AnimationSet = Globals.AnimationSets[_className];

            // A point-on-plane joint with a Z normal holds the body at its spawn Z coordinate.
            popjZ = new PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position, new Vector3(0, 0, 1), _newbody.Body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            SetAxis(Orientation.HORIZONTAL);


            // Starting in Teleport means Update skips everything else until the body first touches
            // the ground.
            State = EnemyStates.Teleport;


            


            // Three recolored texture sets are built by swapping the two blue shades, rewriting
            // the same dictionary between calls; Update picks among them through the weapon's
            // SpriteSetID.
            Dictionary<Color, Color> dict = new Dictionary<Color, Color>();
            dict.Add(new Color(0, 112, 236), new Color(191, 0, 191));
            dict.Add(new Color(56, 188, 255), new Color(255, 199, 255));
            _sprite.CreateTextures( dict);

            dict[new Color(0, 112, 236)] = new Color(0, 100, 0);
            dict[new Color(56, 188, 255)] = new Color(255, 255, 255);
          _sprite.CreateTextures(dict);

          dict[new Color(0, 112, 236)] = new Color(255, 119, 183);
          dict[new Color(56, 188, 255)] = new Color(255, 199, 255);
          _sprite.CreateTextures( dict);


           _weapons.Add(new PharaohManBuster());
            
           Weapon = _weapons[0];
            // Zero ammo consumption lets the buster fire without running out.
            _weapons[0].AmmoConsumption = 0;
            // Time slow and time stop effects don't touch this robot, its sprite or its body.
            AffectedByTimeSlow = false;
            Sprite.AffectedByTimeMan = false;
            NewBody.AffectedByTimeStop = false;
            MM25DGame.Instance.Components.Add(this);
        }
        public override float TakeDamage(damageID did , float damage)
        {
            // Returns -1 and changes nothing while teleporting in, while a fade popup is on top,
            // or during invincibility.
            if (state == EnemyStates.Teleport || state == EnemyStates.TeleportL)
                return -1;
            if (MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp)
                return -1;
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                damage *= 1f;
           
            if (_invSoFar > 0)
                return -1;
            float modifier = damageChart.ContainsKey(did) ? damageChart[did] : 1;
           
            // Damage is rounded up after the multiplier, so any positive hit deals at least 1:
            // Tornado Shot at 4 gives 4 × 0.25 = 1, and Pharaoh shot L at 2 gives 0.64, which
            // rounds up to 1; the clamp keeps life from going below 0.
            int dmg = (int)Math.Ceiling(damage * modifier);
            _life = MathHelper.Clamp(_life - dmg, 0, _life);
            // Each hit that lands restarts the 500 ms invincibility window.
            _invSoFar = _invTime;
            
           if (did != damageID.MEGABUSTER && did != damageID.PROTOBUSTER)
               justbuster = false;
           if (did == damageID.STARCRASH)
               ownweapon = false;
           if (_life > 0)
           {
               AudioPlayer.PlaySfx("player_hurt");
               hurtEffect = new ExplosionEffect(NewBody.Body.Position, ExplosionEffect.ExplosionType.RobotHurt, GetOrientation());
           }
           else
           {
               // On the killing hit, the buster-only flag at index 1 is set from justbuster unless
               // it is already true, and the one-shot flag is set; the Globals checks then decide
               // whether each achievement shows.
               if (!Globals.busteronly[1])
                   Globals.busteronly[1] = justbuster;
               if(Globals.BusterOnly())
               AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.BUSTERONLY);
                if (!Globals.oneshotman[1])
                    Globals.oneshotman[1] = true;
               
                if (Globals.OneShotMan())
                    AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.ONESHOTMAN);
                // Finishing the robot with any Pharaoh shot variant, with no earlier Star Crash
                // hit, shows notification 19.
                if(ownweapon)
                switch (did)
                {
                    case damageID.PHARAOHSHOT:
                    case damageID.PHARAOHSHOTL:
                    case damageID.PHARAOHSHOTM:
                    case damageID.PHARAOHSHOTS:
                        AchievementNotification.ShowNotification(19);
                        break;
                       
                }
               
                
           }
            // Returns the remaining life; removal happens in the next Update.
            return _life; 

           
        }
        public void Shoot(bool onAir = true)
        {
            // Starts an attack with a 200 ms countdown that Update decrements, firing the air
            // projectile when it runs out during a jump.
            Attacking = true;
           
            
            _shootTimeSoFar = 200;

        }
        public override void Kill()
        {

            

            // The death explosion and sound are started before Remove takes the robot out.
            ExplosionEffect p = new ExplosionEffect(Sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionPlayer, GetOrientation());

            AudioPlayer.PlaySfx("player_die");
            Remove();
        }

    }
}
