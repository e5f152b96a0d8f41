/*
 * Drives a QuickMan robot that fights as an enemy, built on the ProtoMan player behaviour. The
 * constructor sets movement and shot timings and a recoloured health bar. Init must run before the
 * first Update, because Update and TakeDamage both use the body Init creates. Init builds that
 * body in the NCEnemies group, along with the sprite, the depth-plane joint and the damage chart,
 * and equips a single MegaBuster. Each frame Update scales horizontal speed and keeps the hurt
 * effect on the body. TakeDamage applies the chart and the invulnerability window, and on defeat
 * sets the achievement flags in slot 2. Kill removes every QuickManProjectile along with the
 * robot.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities;
using BEPUphysics.Constraints.TwoEntity.Joints;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class QuickMan : ProtoMan
    {
        /// <summary>
        /// Sets base tuning before Init runs; the life of 1 set here is replaced by 28 in Init.
        /// </summary>
        public QuickMan() {
            this.damageID = damageID.QUICKMAN;
            damageVal = 4;

            _invTime = 500;
            AdditionalGravity = new Vector3(0, 400, 0);
            JumpSpeed = 200;
            PreWalkSpeed = 48.0f;

            _shootTimeAnim = 150;
            _shootTimeShotPressed = 950;
            _shootTimeAirAnim = 999;

            _life = 1;

            _walkingSpeed = 45;

            _invTime = 500;

            // Loads the shared health bar element and swaps two of its source colours through a
            // key-to-replacement map to give this fight its own bar colours.
            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            Dictionary<Color, Color> pallete = new Dictionary<Color, Color>();
            pallete.Add(new Color(255, 0, 0), new Color(231, 0, 90) );
            pallete.Add(new Color(255, 255, 255), new Color(255, 189, 0));
            _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, pallete);
        }

        /// <summary>
        /// Holds the most recent hurt effect so Update can keep its first sprite on the robot's
        /// body; once set, it is only replaced by the next hurt effect.
        /// </summary>
        ExplosionEffect e;
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if(e != null)
                e.GetSprites()[0].Body.Position = NewBody.Body.Position;

            // Scales the current X and Z velocity by Globals.speedPlayer on every frame and leaves
            // Y alone; with a factor of 1 the velocity is unchanged.
            NewBody.Body.LinearVelocity = NewBody.Body.LinearVelocity * new Vector3(Globals.speedPlayer, 1, Globals.speedPlayer);
            
            MakeDamage();

        }

        /// <summary>
        /// Only raises the Attacking flag; the actual firing is left to code that reads it.
        /// </summary>
        public void Shoot()
        {
            Attacking = true;
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // Writes mirrored into the caller's parameters object, so whoever holds that object
            // sees the change.
            parameters.mirrored = true;
            _className = "QuickMan";

            Parameters = parameters;
            
            _life = 28;

            Vector3 pos = Vector3.Zero;

            if (parameters is MM25DContentLibBase.SpawnableParameters_Player)
                pos = (parameters as MM25DContentLibBase.SpawnableParameters_Player).Position;

            // Creates the character body in the non-player enemy collision group, with this robot
            // as its owner.
            _newbody = new CharacterController(pos, 15, 8, 4.5f, 1, 40, CollisionDefinitions.CollisionGroups.NCEnemies, this);
            _newbody.JumpSpeed = JumpSpeed;

            _newbody.Body.IsAffectedByGravity = false;

            MM25DGame.Instance.PhysicsSystem.Add(_newbody);

            // Multipliers per damage source that TakeDamage applies to incoming damage; sources
            // missing from the chart use a multiplier of 1.
            damageChart.Add(damageID.TIMEBUSTER, 04);
            damageChart.Add(damageID.MEGABUSTER, 2.5f);
            damageChart.Add(damageID.LASERTRIDENT, .5f);
            damageChart.Add(damageID.PHARAOHSHOTS, 1);
            damageChart.Add(damageID.PHARAOHSHOTM, .5f);
            damageChart.Add(damageID.PHARAOHSHOTL, .32f);
            damageChart.Add(damageID.QUICKBOOMERANG, 1);
            damageChart.Add(damageID.SEARCHSNAKE, 1);
            damageChart.Add(damageID.SHADOWBLADE, 1);
            damageChart.Add(damageID.STARCRASH, 1);
            damageChart.Add(damageID.TORNADOSHOT, .25f);

            _sprite = new SpriteObject(_newbody.Body);
            _sprite.CenterOffsetY = -36.5f;

            _sprite.TextureResizeFactor = .3f;

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.PlayerRobot;
            _newbody.Body.Tag = tag;
            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;

            _newbody.Body.Position = pos;


            _sprite.AnimationSet = Globals.AnimationSets[_className];

            // The joint anchored at the spawn point with normal (0,0,1) keeps the body on the
            // plane z = spawn z.
            popjZ = new PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position, new Vector3(0, 0, 1), _newbody.Body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            SetAxis(Orientation.HORIZONTAL);

            // Starts in Teleport, and TakeDamage ignores every hit while the state is Teleport or
            // TeleportL.
            State = EnemyStates.Teleport;

            // One MegaBuster that allows one shot on screen at a time and uses no ammo.
            _weapons.Add(new MegaBuster());
            Weapon = _weapons[0];
            _weapons[0].setMaxShots(1);
            _weapons[0].AmmoConsumption = 0;
            // Registering as a game component makes the game loop call Update.
            MM25DGame.Instance.Components.Add(this);
        }

        /// <summary>
        /// Stays true only while every accepted hit has come from MEGABUSTER or PROTOBUSTER; once
        /// it turns false, it never turns back.
        /// </summary>
        bool justbuster = true; 
        /// <summary>
        /// Returns -1 when a hit is ignored, and otherwise the remaining life, which is 0 on
        /// defeat.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            // Raw damage has a floor of 1, so together with the positive multipliers every
            // accepted hit removes at least 1 life.
            if (damage <= 1) damage = 1;

            //Teleporting
            if (state == EnemyStates.Teleport || state == EnemyStates.TeleportL)
                return -1;

            //Fadetoblack
            if (MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp)
                return -1;

            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                damage *= 1;

            // Each accepted hit resets _invSoFar to _invTime (500), and hits are rejected for as
            // long as it stays above 0.
            if (_invSoFar > 0)
                return -1;
            float mod = 1;

            if (damageChart.ContainsKey(did) == true)
                mod = damageChart[did];

            // Worked example: a MEGABUSTER hit of 1 gives 1 × 2.5 = 2.5, which rounds up to 3; a
            // TORNADOSHOT hit of 1 gives 0.25, which rounds up to 1.
            int res = (int)Math.Ceiling(damage * mod);

            // The clamp to the range 0 to current life keeps life from going negative.
            _life = MathHelper.Clamp(_life - res, 0, _life);
            _invSoFar = _invTime;
            if (did != damageID.MEGABUSTER && did != damageID.PROTOBUSTER)
                justbuster = false;

            if (_life > 0)
            {
                AudioPlayer.PlaySfx("player_hurt");
                e = new ExplosionEffect(NewBody.Body.Position, ExplosionEffect.ExplosionType.RobotHurt, GetOrientation());
            }
            else
            {

                // Slot 2 of busteronly is written only while it is false, so a buster-only win
                // recorded earlier is never cleared here.
                if (!Globals.busteronly[2])
                    Globals.busteronly[2] = justbuster;

                if (Globals.BusterOnly())
                    AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.BUSTERONLY);

                // Defeat always marks slot 2 of oneshotman, after which the global check decides
                // whether to show the achievement.
                if (!Globals.oneshotman[2])
                    Globals.oneshotman[2] = true;

                if(Globals.OneShotMan())
                    AchievementNotification.ShowNotification((int)AchievementNotification.Achievements.ONESHOTMAN);

            }

            return _life;
        }

        public override void Kill()
        {
            // This local explosion is separate from the hurt-effect field.
            ExplosionEffect e = new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionPlayer, GetOrientation());
            AudioPlayer.PlaySfx("player_die");

            // Projectiles are gathered first and removed after the loop, so any change Remove
            // makes to the component collection happens once enumeration has finished.
            ArrayList remList = new ArrayList();

            foreach (GameComponent gc in MM25DGame.Instance.Components)
            {
                // Matches every QuickManProjectile in the game, whatever robot fired it.
                if (gc is QuickManProjectile)
                    remList.Add(gc);
            }

            for (int i = 0; i < remList.Count; i++)
                (remList[i] as QuickManProjectile).Remove();

            // Calls base.Remove rather than base.Kill, so only the effects set up above play on
            // death.
            base.Remove();
        }
    }
}
