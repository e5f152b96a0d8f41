/*
 * Runs the Punk boss, built on ProtoMan's character controller and input handling. The constructor
 * tunes movement, timings and a palette-swapped health bar element. Init builds the body, damage
 * chart, PunkBuster weapon and teleport start state. Each Update fires a pending shot, sets the
 * collision group from the Curl state, and runs the rolling charge, its rebound off a wall and the
 * uncurl on the way down. It also cancels a slide on player contact and sets contact damage.
 * TakeDamage skips damage while teleporting, during a fade, while curled or while invulnerable.
 * Kill clears QuickManProjectiles and removes the boss.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MM25DContentLibBase;
using MM25D.Weapons;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;

namespace MM25D
{
    public class Punk : ProtoMan
    {
        public Punk()
        {
            damageID = damageID.PUNK;
            damageVal = 5;
            // _invTime is 500 ms. TakeDamage copies it into _invSoFar after each hit it accepts.
            _invTime = 500;
            AdditionalGravity = new Vector3(0, 400, 0);
            JumpSpeed = 200;
            PreWalkSpeed = 48;
            _shootTimeAnim = 150;
            _shootTimeShotPressed = 950;
            _shootTimeAirAnim = 999;
            _life = 1;
            OriginalJumpSpeed = JumpSpeed;
            _walkingSpeed = 80;
            _invTime = 500;
            SlidingSpeed = 200;
            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");

            // Recolors the health bar texture: pure red maps to (208,31,0) and white to
            // (235,185,32).
            var palette = new System.Collections.Generic.Dictionary<Color, Color>();
            palette.Add(new Color(255, 0, 0), new Color(208, 31, 0));
            palette.Add(new Color(255, 255, 255), new Color(235, 185, 32));

            _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, palette);
            UniqueName = "Punk";
        }

        Random rand = new Random();
        /// <summary>
        /// How long in milliseconds a screen shake started by a wall impact lasts before Update
        /// clears Globals.ScreenShake.
        /// </summary>
        private float _SHAKETIME = 333.4f;
        private float _elapsedScreenShake;
        bool rolling = false;
        /// <summary>
        /// Latest hurt effect. Update keeps its first sprite on the body's position.
        /// </summary>
        private ExplosionEffect e;
        /// <summary>
        /// Set by shoot and cleared by Update on animation frame 1, so each shoot call fires at
        /// most one shot.
        /// </summary>
        bool canShoot = false;

        public override void Update(GameTime gameTime)
        {
 	         base.Update(gameTime);

             Vector3 position = _sprite.Body.Position;

             // The shot is released on animation frame 1 of the attack. canShoot is cleared on
             // that frame whether or not a shot was fired.
             if (Attacking && _sprite.currentFrame == 1 )
             {
                 if (canShoot)
                 {
                     if (Sprite.MirrorHz)
                     {
                         // Aims from a point 9 units to the side and 8 up, toward the closest
                         // player. The muzzle is 5 units to the side and 4 up, with the side
                         // mirrored by facing. rand.Next(0,2) is 0 or 1, so half of the shots are
                         // aimed 17 units higher.
                         DirtoShoot = ClosestPlayer().Robot.Sprite.Body.Position - (NewBody.Body.Position +
                             new Vector3(9, 8, 0));
                         if (rand.Next(0,2) == 1) {
                             DirtoShoot = DirtoShoot + Vector3.Up * 17;
                         }
                         _weapon.Shoot(position + new Vector3(5, 4, 0), DirtoShoot);
                     }
                     else
                     {
                         DirtoShoot = ClosestPlayer().Robot.Sprite.Body.Position - (NewBody.Body.Position +
                             new Vector3(-9, 8, 0));
                         if (rand.Next(0, 2) == 1)
                         {
                             DirtoShoot = DirtoShoot + Vector3.Up * 17;
                         }
                         _weapon.Shoot(position + new Vector3(-5, 4, 0), DirtoShoot);
                     }

                 }
                 canShoot = false;
             }

             // While curled, the InvincibleEnemies group makes TakeDamage return -1. Any other
             // state restores NCEnemies on every frame.
             if (state == EnemyStates.Curl)
             {
                 Sprite.setAnimationSequence("Ball", false, 0, 0, -1, true);
                 _newbody.Body.CollisionInformation.CollisionRules.Group =
                     CollisionDefinitions.CollisionGroups.InvincibleEnemies;
             }
             else
             {
                 _newbody.Body.CollisionInformation.CollisionRules.Group =
                     CollisionDefinitions.CollisionGroups.NCEnemies;
             }

             if (Globals.ScreenShake)
             {
                 _elapsedScreenShake += gameTime.ElapsedGameTime.Milliseconds;
                 if (_elapsedScreenShake >= _SHAKETIME)
                 {
                     _elapsedScreenShake = 0;
                     Globals.ScreenShake = false;
                 }
             }
             // Rolling pushes the body at 230 along the camera's right axis, in a sign chosen by
             // MirrorHz. It then casts a 10-unit ray for a low wall. The ray direction also
             // follows MirrorHz, and InvertMovement reverses it.
             if (rolling)
             {
                 float ROLLINGSPEED = 230;

                 if (Sprite.MirrorHz)
                 {
                     NewBody.Body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * ROLLINGSPEED;
                 }
                 else
                 {
                     NewBody.Body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * -ROLLINGSPEED;
                 }

                 bool rayEnd = false;

                 if (InvertMovement())
                 {
                     if (!Sprite.MirrorHz)
                     {
                         rayEnd = NewBody.rayCastLowerWall(10, MM25DGame.Instance.Camera.Right(this), true);
                     }
                     else
                     {
                         rayEnd = NewBody.rayCastLowerWall(10, -MM25DGame.Instance.Camera.Right(this), true);
                     }
                     
                }
                 else
                 {
                     if (Sprite.MirrorHz)
                     {
                         rayEnd = NewBody.rayCastLowerWall(10, MM25DGame.Instance.Camera.Right(this), true);
                     }
                     else
                     {
                         rayEnd = NewBody.rayCastLowerWall(10, -MM25DGame.Instance.Camera.Right(this), true);
                     }
                 }
                 // On hitting a wall: plays an impact sound, starts a screen shake, flips facing,
                 // then bounces back at 80 sideways and 150 up, and switches to Jump.
                 if (rayEnd)
                 {
                     AudioPlayer.PlaySfx("punk_impact");
                     Globals.ScreenShake = true;
                     float ENDROLLINGSPEED = 80;
                     Sprite.MirrorHz = !Sprite.MirrorHz;
                     float BOUNCE = 150;

                     if (Sprite.MirrorHz)
                     {
                         NewBody.Body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * -ENDROLLINGSPEED;
                     }
                     else
                     {
                         NewBody.Body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * ENDROLLINGSPEED; 
                     }
                     NewBody.Body.LinearVelocity += Vector3.Up*BOUNCE;

   
                     State = EnemyStates.Jump;
                     rolling = false;
                 }
             }
             else if (Sprite.GetAnimSequence().Equals("Ball") && State == EnemyStates.Jump)
             {
                 // While still in the Ball animation after the bounce, the body drifts at 30 using
                 // the camera right vector's X part for both X and Z, and keeps its vertical
                 // speed. Once it starts falling (Y velocity below zero) it plays Uncurl and then
                 // Jump.
                 float RETURNSPEED = 30;

                 if (!Sprite.MirrorHz)
                 {
                     NewBody.Body.LinearVelocity = new Vector3(MM25DGame.Instance.Camera.Right(this).X * -RETURNSPEED,
                     NewBody.Body.LinearVelocity.Y, MM25DGame.Instance.Camera.Right(this).X * -RETURNSPEED);
                 }
                 else
                 {
                     NewBody.Body.LinearVelocity = new Vector3(MM25DGame.Instance.Camera.Right(this).X * RETURNSPEED,
                     NewBody.Body.LinearVelocity.Y, MM25DGame.Instance.Camera.Right(this).X * RETURNSPEED);
                 }
                 if (NewBody.Body.LinearVelocity.Y < 0)
                 {
                     Sprite.setAnimationSequence("Uncurl", false, 0, 0, -1, true);
                     Sprite.setNextAnimationSequence("Jump");
                 }
             }

             // Moves to the next overlap pair unless one side of it is in the Player group. Any
             // player contact while Sliding cancels the slide.
             foreach (var item in Sprite.Body.CollisionInformation.Pairs)
             {
                 
                 if (!item.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                 {
                     if (!item.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                     {
                         continue;
                     }
                 }
                 if (state == EnemyStates.Sliding)
                 {
                     CancelSlide();
                 }
             }

             if (Sprite.GetAnimSequence().Equals("Slide"))
             {
                 Sprite.CenterOffsetY = -35.5f;
             }
             else
             {
                 Sprite.CenterOffsetY = -36.5f;
             }

             // Keeps the latest hurt explosion attached to the moving body.
             if (e != null)
             {
                 e.GetSprites()[0].Body.Position = NewBody.Body.Position;
             }

             // Contact damage is 8 while rolling and 5 otherwise, set just before MakeDamage
             // applies it.
             if (rolling)
             {
                 damageVal = 8;
             }
             else
             {
                 damageVal = 5;
             }
             MakeDamage();
        }

        public void Roll()
        {
            rolling = true;
            AudioPlayer.PlaySfx("punk_projectile");
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            // Forces a mirrored start. The spawn position is read only from player spawn
            // parameters; any other parameter type leaves it at Vector3.Zero.
            parameters.mirrored = true;
            _className = "Punk";
            Parameters = parameters;
            _life = 28f;
            var param = Vector3.Zero;
            if (parameters is SpawnableParameters_Player)
            {
                param = (parameters as SpawnableParameters_Player).Position;
            }

            _newbody = new CharacterController(
                param
               , 15f,
                15, 4.5f, 1f, 40f, CollisionDefinitions.CollisionGroups.NCEnemies, this);
            _newbody.JumpSpeed = JumpSpeed;
            _newbody.Body.IsAffectedByGravity = false;

            MM25DGame.Instance.PhysicsSystem.Add(_newbody);

            // Damage multipliers: LASERTRIDENT 1.5, QUICKBOOMERANG 2, and TORNADOSHOT and both
            // PHARAOH shots 0.25. Other damage IDs use 1 in TakeDamage.
            damageChart.Add(damageID.LASERTRIDENT, 1.5f);
            damageChart.Add(damageID.QUICKBOOMERANG, 2);
            damageChart.Add(damageID.TORNADOSHOT, 0.25f);
            damageChart.Add(damageID.PHARAOHSHOTM, 0.25f);
            damageChart.Add(damageID.PHARAOHSHOTL, 0.25f);


            _sprite = new SpriteObject(_newbody.Body);

            _sprite.CenterOffsetY = -36.5f;


            _sprite.TextureResizeFactor = 0.3f;

            EntityTag et = new EntityTag();
            et.Owner = this;
			// The body is tagged as a PlayerRobot, even though its collision group is an enemy
			// one.
			et.Type = EntityTag.EntityType.PlayerRobot;



            _newbody.Body.Tag = et;

            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;

            _newbody.Body.Position = param;

            _sprite.AnimationSet = Globals.AnimationSets[_className];

            // Plane joint with normal (0,0,1) through the spawn point, so the body's anchor stays
            // at the spawn Z.
            popjZ = new PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position, new Vector3(0, 0, 1),
                _newbody.Body.Position);

            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            SetAxis(Orientation.HORIZONTAL);

            // Starts in Teleport, where TakeDamage returns -1, so the boss takes no damage while
            // it appears.
            State = EnemyStates.Teleport;

            _weapons.Add(new PunkBuster());
            
            Weapon = _weapons[0];
            // Ammo consumption zero lets PunkBuster fire without draining energy.
            _weapons[0].AmmoConsumption = 0;

            // Punk shouldn't be affected by time man time stopper
            Sprite.AffectedByTimeMan = false;
            NewBody.AffectedByTimeStop = false;
            AffectedByTimeSlow = false;

            MM25DGame.Instance.Components.Add(this);
        }

        // Punk Shoot Method
        public override bool shoot(bool start)
        {
            // Only marks a shot as pending. Update fires it on animation frame 1. Setting
            // _shootTimeSoFar to _shootTimeAirAnim (999) starts the attack timing at its air
            // value, and the method always returns true.
            canShoot = true;

            Vector3 position = _sprite.Body.Position;


            _shootTimeSoFar = _shootTimeAirAnim;
            Attacking = true;

            justpressedShoot = false;

            return true;
        }

        public override float TakeDamage(damageID did, float damage)
        {
            // -1 tells the caller the hit was ignored. The checks run in order: teleport states, a
            // FadeToBlackPopUp on top of the screen stack, the Curl invincibility group, then the
            // invulnerability timer.
            if (state.Equals(EnemyStates.Teleport) || state.Equals(EnemyStates.TeleportL))
            {
                return -1;
            }

			if (MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp)
			{
				return -1;
			}

			if(_newbody.Body.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.InvincibleEnemies)
			{
				return -1;
			}
			
			if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
				damage *= 1;

            if (_invSoFar > 0)
            {
                return -1;
            }

            // Damage is multiplied by the chart entry and rounded up. For example, a 3-damage
            // TORNADOSHOT gives 0.75 and costs 1 point; a 3-damage LASERTRIDENT gives 4.5 and
            // costs 5.
            float damageMultiplier = (damageChart.ContainsKey(did)) ? damageChart[did] : 1;

            var _damage = (int)Math.Ceiling(damage * damageMultiplier);

            // The clamp keeps _life from going below zero. Any accepted hit then starts a 500 ms
            // invulnerability window.
            _life = MathHelper.Clamp(_life - _damage, 0, _life);
            _invSoFar = _invTime;
            if (_life > 0)
            {
                AudioPlayer.PlaySfx("player_hurt");
                // The hurt effect and sound play only when the boss survives the hit; the value
                // returned is the remaining life.
                e = new ExplosionEffect(_newbody.Body.Position, ExplosionEffect.ExplosionType.RobotHurt, GetOrientation());
            }

            return _life;
        }

        public override void Kill()
        {
            // Stops any shake in progress, then shows the death explosion and plays the death
            // sound.
            Globals.ScreenShake = false;
            new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionPlayer, GetOrientation());
            AudioPlayer.PlaySfx("player_die");

            // QuickManProjectiles are first collected, then removed in a second loop, so the
            // components collection is not changed while it is being enumerated.
            var items = new System.Collections.ArrayList();
            //we need to remove quickmanprojectiles, becaouse hey, there are weird as hell
            foreach (var item in MM25DGame.Instance.Components)
            {
                if (item is QuickManProjectile)
                {
                    items.Add(item);
                }
            }         
            
            for (int i = 0; i < items.Count; i++)
            {
                (items[i] as QuickManProjectile).Remove();
            }

            // Calls base.Remove directly, not base.Kill.
            base.Remove();
        }

        public override void SolveInput(PlayerInput pinput)
        {
            if (Weapon != null)
            {
                // When the weapon reports KeepAttacking, that state is kept in weap and this
                // frame's input goes no further. The base input handling runs only while a weapon
                // is set.
                if (Weapon.SolveInput(pinput) == EnemyStates.KeepAttacking)
                {
                    weap = EnemyStates.KeepAttacking;
                    return;
                }
            }

            if (Weapon != null)
                base.SolveInput(pinput);
        }
    }
}
