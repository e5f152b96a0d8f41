/*
 * Runs an enemy built on ProtoMan's movement and shooting, started by a MegaManKillers component.
 * The constructor finds that component and registers this instance with it, and Init builds a
 * character body, a separate sword box and the weapon, leaving the sprite hidden. Update waits
 * while idle until the last player's energy bar is full, then bursts out of the component's
 * capsule. From then on it moves the sword box and sprite offsets to match the current animation
 * and deals damage with both body and sword. TakeDamage feeds hits during StandShoot2 or
 * StandShoot3 into the weapon's shot counter, and otherwise applies chart-scaled, rounded-up
 * damage subject to several immunity cases.
 */
namespace MM25D
{
    using BEPUphysics;
    using BEPUphysics.Collidables;
    using BEPUphysics.Collidables.MobileCollidables;
    using BEPUphysics.Entities;
    using BEPUphysics.Entities.Prefabs;
    using BEPUphysics.MathExtensions;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Enker miniboss
    /// </summary>
    public class Enker : ProtoMan
    {
        /// <summary>
        /// Set once the capsule start sequence in Update has run, so that sequence happens only
        /// once.
        /// </summary>
        private bool started = false;
        private MegaManKillers mgk;
        /// <summary>
        /// Most recent hurt effect; Update keeps its first sprite on the body.
        /// </summary>
        private ExplosionEffect e;
        /// <summary>
        /// Damage box for the sword attacks, moved by Update according to the animation.
        /// </summary>
        private Box Sword;
        public Enker()
        {
            // Where a field is assigned twice the later value holds, so damageVal ends as 4 and
            // _invTime as 500.
            this.damageVal = 5;
            this.SlidingTime = 1800;
            this.damageID = damageID.ENKER;
            this.damageVal = 4;
            this._invTime = 500;
            this.AdditionalGravity = new Vector3(0, 400, 0);
            this.JumpSpeed = 170;
            this.PreWalkSpeed = 48f;
            this._shootTimeAnim = 150f;
            this._shootTimeShotPressed = 950;
            this._shootTimeAirAnim = 999;
            this._life = 1;
            // OriginalJumpSpeed takes the 170 set just above.
            this.OriginalJumpSpeed = this.JumpSpeed;
            this._walkingSpeed = 117.5f;
            this._invTime = 500;
            // The sliding speed works out to 132.
            this.SlidingSpeed = 1.2f * 110;
            // The health bar texture is palette-swapped: pure red pixels become RGB 235,185,32 and
            // white maps to itself.
            this._HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            System.Collections.Generic.Dictionary<Color, Color> sw = new System.Collections.Generic.Dictionary<Color, Color>();
            sw.Add(new Color(255, 0, 0), new Color(235, 185, 32));
            sw.Add(new Color(255, 255, 255), new Color(255, 255, 255));
            this._HealthBarElement = SpriteObject.PalleteSwap(this._HealthBarElement, sw);

            // Takes the first MegaManKillers among the game components. If none is registered, mgk
            // stays null and the assignment below throws, so that component must exist before this
            // constructor runs.
            foreach (GameComponent c in MM25DGame.Instance.Components)
            {
                if (c is MegaManKillers)
                {
                    this.mgk = c as MegaManKillers;
                    break;
                }
            }

            this.mgk._state = MegaManKillers.State.ENKER;
            this.mgk._enker = this;
            this.mgk.FlashEnkerCapsule();
        }

        public bool Started
        {
            get { return started; }
        }

        public override void Update(GameTime gameTime)
        {
            // While idle, the horizontal velocity is cleared and the vertical one kept, so the
            // robot stops in place but can still fall.
            if (this.state == EnemyStates.Idle)
            {
                this.NewBody.Body.LinearVelocity = new Vector3(0, this.NewBody.Body.LinearVelocity.Y, 0);
            }

            base.Update(gameTime);
            // Every frame overwrites the collision group: InvincibleEnemies while sliding or in
            // StandShoot, NCEnemies otherwise.
            if (this.state == EnemyStates.Sliding || this.Sprite.GetAnimSequence().Equals("StandShoot"))
            {
                this.NewBody.Body.CollisionInformation.CollisionRules.Group =
                    CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            }
            else
            {
                this.NewBody.Body.CollisionInformation.CollisionRules.Group =
                    CollisionDefinitions.CollisionGroups.NCEnemies;
            }

            // Start sequence, run once: an explosion 10 units above the capsule body, the capsule
            // hidden, this sprite shown, and a jump from 6 units right of and 5 below the capsule.
            if (this.state == EnemyStates.Idle && !this.Started &&
                MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1]._overlayEnergyDisplay.FullHealth())
            {
                ExplosionEffect e = new ExplosionEffect(
                    this.mgk.enker.Body.Position + new Vector3(0, 10f, 0),
                    ExplosionEffect.ExplosionType.ExplosionA, this.GetOrientation());
                AudioPlayer.PlaySfx("explosion_a");
                this.mgk.enker.ShouldBeVisible = false;
                this.Sprite.toDraw = true;
                this.State = EnemyStates.Jump;
                this.started = true;
                this.NewBody.Body.Position = this.mgk.enker.Body.Position + new Vector3(6f, -5, 0f);
                // Z is forced to 0 so the start point lies on the plane that the Z-normal joint
                // from Init allows.
                this.NewBody.Body.Position =
                    new Vector3(this.NewBody.Body.Position.X, this.NewBody.Body.Position.Y, 0);
            }

            // An idle robot with no support beneath it is switched to Jump so it falls.
            if (this.state == EnemyStates.Idle && !this.NewBody.IsSupported)
            {
                this.state = EnemyStates.Jump;
            }

            if (this.Sprite.GetAnimSequence().Equals("Slide"))
            {
                // The sprite is drawn one unit higher during Slide than in every other animation.
                this.Sprite.CenterOffsetY = -35.5f;
            }
            else
            {
                this.Sprite.CenterOffsetY = -36.5f;
            }

            // Sword
            if (this.Sprite.GetAnimSequence().Equals("StandShoot"))
            {
                // The sword box reaches 13 units ahead along X: +13 when the sprite is mirrored,
                // -13 otherwise. The 20-long box stays horizontal.
                this.Sword.Position = this.NewBody.Position + (this.Sprite.MirrorHz ? new Vector3(13, 0, 0) : new Vector3(-13, 0, 0));
                this.Sword.Orientation = Quaternion.CreateFromYawPitchRoll(0, 0, MathHelper.ToRadians(0));
                if (this.GetOrientation() == Orientation.DEPTH)
                {
                    this.Sprite.CenterOffsetZ = -10;
                }
                else
                {
                    // The sprite is shifted 10 units during StandShoot, along Z in depth
                    // orientation and along X otherwise, and reset to 0 in the other branches.
                    this.Sprite.CenterOffsetX = 10;
                }
            }
            else if (this.Sprite.GetAnimSequence().Equals("StandShoot2") || this.Sprite.GetAnimSequence().Equals("StandShoot3"))
            {
                this.Sword.Position = this.NewBody.Position + Vector3.Up * 12;
                // A 90 degree roll about Z turns the 20-long box upright, centred 12 units above
                // the body.
                this.Sword.Orientation = Quaternion.CreateFromYawPitchRoll(0, 0, MathHelper.ToRadians(90));
                if (this.GetOrientation() == Orientation.DEPTH)
                {
                    this.Sprite.CenterOffsetZ = 0;
                }
                else
                {
                    this.Sprite.CenterOffsetX = 0;
                }
            }
            else
            {
                if (this.GetOrientation() == Orientation.DEPTH)
                {
                    this.Sprite.CenterOffsetZ = 0f;
                }
                else
                {
                    this.Sprite.CenterOffsetX = 0;
                }

                // Outside the sword animations the box is parked at the world origin.
                this.Sword.Position = Vector3.Zero;
            }

            if (this.e != null)
            {
                this.e.GetSprites()[0].Body.Position = this.NewBody.Body.Position;
            }

            this.MakeDamage();
            // Damage is applied once for the body and once for the sword box, both with Enker's
            // damage ID and a value of 4.
            this.MakeDamage(this.Sword, this.damageID, this.damageVal);
        }

        /// <summary>
        /// Starts attacking
        /// </summary>
        public void Shoot()
        {
            // Sets Attacking, which the inherited attack logic and Charging read.
            this.Attacking = true;
        }

        /// <summary>
        /// True only while attacking in StandShoot2 or StandShoot3, the animations during which
        /// TakeDamage counts shots for the weapon.
        /// </summary>
        public bool Charging()
        {
            if (this.Attacking)
            {
                if (this.Sprite.GetAnimSequence().Equals("StandShoot2") || this.Sprite.GetAnimSequence().Equals("StandShoot3"))
                {
                    return true;
                }
            }

            return false;
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // Forces mirrored on the shared parameters object before anything reads it.
            parameters.mirrored = true;
            this._className = "Enker";
            this.Parameters = parameters;
            this._life = 28;
            // The spawn position is used only when the parameters are player parameters; any other
            // type spawns at the origin.
            Vector3 pos = Vector3.Zero;
            if (parameters is MM25DContentLibBase.SpawnableParameters_Player)
            {
                pos = (parameters as MM25DContentLibBase.SpawnableParameters_Player).Position;
            }

            this._newbody = new CharacterController(
                pos,
                15,
                15,
                4.5f,
                1f,
                40,
                CollisionDefinitions.CollisionGroups.NCEnemies,
                this);
            this._newbody.JumpSpeed = this.JumpSpeed;
            // The body's own gravity is off; JumpSpeed 170 is copied into the controller.
            this._newbody.Body.IsAffectedByGravity = false;

            // A 20 by 5 by 5 sword box in the same NCEnemies group, given its position by Update.
            this.Sword = new Box(Vector3.Zero, 20, 5, 5);
            this.Sword.CollisionInformation.CollisionRules.Group =
                CollisionDefinitions.CollisionGroups.NCEnemies;

            MM25DGame.Instance.PhysicsSystem.Add(this._newbody);
            MM25DGame.Instance.PhysicsSystem.Add(this.Sword);

            // These multipliers scale incoming damage in TakeDamage, and unlisted IDs use 1.
            // Example: damage 1 from PHARAOHSHOTL counts as 2.5.
            this.damageChart.Add(damageID.PHARAOHSHOTS, 1.5f);
            this.damageChart.Add(damageID.PHARAOHSHOTM, 1.5f);
            this.damageChart.Add(damageID.PHARAOHSHOTL, 2.5f);
            this.damageChart.Add(damageID.STARCRASH, 2);
            this.damageChart.Add(damageID.TORNADOSHOT, 0.25f);

            this._sprite = new SpriteObject(this._newbody.Body);
            this._sprite.CenterOffsetY = -36.5f;
            this._sprite.TextureResizeFactor = 0.3f;
            // One tag typed PlayerRobot and owned by this is shared by the body and the sword.
            EntityTag t = new EntityTag();
            t.Owner = this;
            t.Type = EntityTag.EntityType.PlayerRobot;
            this._newbody.Body.Tag = t;
            this.Sword.Tag = t;
            this._newbody.Body.CollisionInformation.CollisionRules.Group =
                CollisionDefinitions.CollisionGroups.NCEnemies;
            this._newbody.Body.Position = pos;
            this._sprite.AnimationSet = Globals.AnimationSets[this._className];
            // A Z-normal plane joint at the spawn point keeps the body in the horizontal
            // orientation's plane.
            this.popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(
                this._newbody.Body, null,
                this._newbody.Body.Position, new Vector3(0, 0, 1), this._newbody.Body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(this.popjZ);
            this.SetAxis(Orientation.HORIZONTAL);
            this.State = EnemyStates.Teleport;
            this._weapons.Add(new EnkerBusterBuster(false));
            this.Weapon = this._weapons[0];
            // Zero ammo consumption lets the weapon fire without running out.
            this._weapons[0].AmmoConsumption = 0;

            // The sprite, body and robot all ignore time stop and time slow.
            this.Sprite.AffectedByTimeMan = false;
            this.NewBody.AffectedByTimeStop = false;
            this.AffectedByTimeSlow = false;

            // Hidden enker
            MM25DGame.Instance.Components.Add(this);
            this.Sprite.toDraw = false;
            // Init ends with the robot in Jump and hidden; Update's start sequence shows it.
            this.State = EnemyStates.Jump;
        }

        public override float TakeDamage(damageID did, float damage)
        {
            // Multiplier from the damage chart, 1 for IDs not listed.
            float multiplicador = this.damageChart.ContainsKey(did) ? this.damageChart[did] : 1;

            if (this.Sprite.GetAnimSequence().Equals("StandShoot2"))
            {
                // A hit during StandShoot2 switches to StandShoot3 at the same elapsed time,
                // before any immunity check.
                this.Sprite.setAnimationSequence("StandShoot3", false, 0, this.Sprite.TotalElapsed(), -1, false);
            }

            if (this.Attacking)
            {
                if (this.Sprite.GetAnimSequence().Equals("StandShoot2") || this.Sprite.GetAnimSequence().Equals("StandShoot3"))
                {
                    (this.Weapon as EnkerBusterBuster).IncreaseShotsTaken((int)(damage * multiplicador));
                    AudioPlayer.PlaySfx("enker_charge");
                }
            }

            // The immunity cases return -1 with life unchanged: teleporting, sliding, a fade popup
            // on top of the screen, StandShoot, and an invulnerability timer still running.
            // StandShoot2 and StandShoot3 are not among them.
            if (this.state == EnemyStates.Teleport || this.state == EnemyStates.TeleportL || this.state == EnemyStates.Sliding)
            {
                return -1;
            }

            if (MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp)
            {
                return -1;
            }

            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
            {
                damage = 1 * damage;
            }

            if (this.Sprite.GetAnimSequence().Equals("StandShoot"))
            {
                return -1;
            }

            if (this._invSoFar > 0)
            {
                return -1;
            }

            // Rounding up means every accepted hit costs at least 1. Example: damage 1 from
            // TORNADOSHOT gives ceiling(0.25) = 1, and PHARAOHSHOTL gives ceiling(2.5) = 3.
            int damageRoundedUp = (int)System.Math.Ceiling(damage * multiplicador);
            // Life is clamped so it never goes below 0.
            this._life = (float)MathHelper.Clamp(this._life - damageRoundedUp, 0, this._life);
            // Opens a 500 ms invulnerability window that blocks further hits until _invSoFar
            // returns to 0.
            this._invSoFar = this._invTime;

            if (this._life > 0)
            {
                AudioPlayer.PlaySfx("player_hurt");
                // The hurt effect is stored in e so Update can keep it on the body.
                this.e = new ExplosionEffect(this.NewBody.Body.Position, ExplosionEffect.ExplosionType.RobotHurt, this.GetOrientation());
            }

            // Returns the remaining life, 0 once the robot is defeated.
            return this._life;
        }

        public override void Kill()
        {
            ExplosionEffect e = new ExplosionEffect(this._sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionPlayer, this.GetOrientation());
            AudioPlayer.PlaySfx("player_die");
            // The sword is removed from physics only while it is still registered, and then Remove
            // runs.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(this.Sword))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(this.Sword);
            }

            this.Remove();
        }

        public override void SolveInput(PlayerInput pinput)
        {
            // While the weapon reports KeepAttacking, ProtoMan's input handling is skipped for
            // that frame.
            if (this.Weapon.SolveInput(pinput) == EnemyStates.KeepAttacking)
            {
                this.weap = EnemyStates.KeepAttacking;
            }
            else
            {
                // Aqui al poner else, teniamos que no elegia la solve input de ProtoMan.
                base.SolveInput(pinput);
            }
        }
    }
}
