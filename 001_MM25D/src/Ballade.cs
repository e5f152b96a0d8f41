/*
 * Ballade is a player-like robot built on ProtoMan. The constructor sets its movement, timing and
 * damage values and recolors its health bar. Init builds the physics body, sprite and
 * BalladeBuster weapon, and the robot starts in the Teleport state. Each Update cancels a slide on
 * contact with a player, keeps the hurt effect on the body, and calls the weapon's LandMine when a
 * jump begins after standing on the ground. TakeDamage scales hits by damageChart and starts an
 * invulnerability window, and Kill clears every buster projectile before removing the robot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using MM25D.Weapons;

namespace MM25D
{
    public class Ballade : ProtoMan
    {

        private bool landed;
        private ExplosionEffect e;
        public Ballade()
            : base()
        {
            damageID = damageID.BALLADE;
            damageVal = 4;
            _invTime = 500;
            AdditionalGravity = new Vector3(0, 400, 0);
            JumpSpeed = 220;

            PreWalkSpeed = 48;
            _shootTimeAnim = 150;
            _shootTimeShotPressed = 950;
            _shootTimeAirAnim = 999;
            _life = 1;
            OriginalJumpSpeed = JumpSpeed;
            _walkingSpeed = 80;
            _invTime = 500;

            SlidingSpeed = 150;

            // The shared energy bar texture is palette-swapped: pixels of pure red and pure white
            // are replaced by the two colors paired with them.
            _HealthBarElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            Dictionary<Color, Color> newColors = new Dictionary<Color, Color>();
            newColors.Add(new Color(255, 0, 0), new Color(128, 0, 240));
            newColors.Add(new Color(255, 255, 255), new Color(240, 184, 56));
            _HealthBarElement = SpriteObject.PalleteSwap(_HealthBarElement, newColors);

            UniqueName = "Ballade";
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Any collision pair on the body where either side is in the Player group ends a
            // slide. Pairs between other groups are skipped.
            foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair in Sprite.Body.CollisionInformation.Pairs)
            {
                if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) &&
                    !pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                {
                    continue;
                }
                if (state == EnemyStates.Sliding)
                {
                    CancelSlide();
                }
            }

            // The Slide sequence and every other sequence use different vertical offsets (-35.5
            // against -36.5), so the offset is reset every frame to match the current sequence.
            if (Sprite.GetAnimSequence().Equals("Slide"))
                Sprite.CenterOffsetY = -35.5f;
            else
                Sprite.CenterOffsetY = -36.5f;

            // e holds the last hurt effect created by TakeDamage. Its first sprite is moved onto
            // the body each frame so the effect follows Ballade.
            if (e != null)
                e.GetSprites()[0].Body.Position = NewBody.Body.Position;
            
            MakeDamage();
            // landed is set only while Ballade is Idle on the ground, and it is cleared after one
            // mine. Each jump that starts from standing therefore lays exactly one mine at the
            // take-off position.
            if (state == EnemyStates.Jump && landed)
            {
                (Weapon as BalladeBuster).LandMine(NewBody.Position);
                landed = false;
            }
            if (state == EnemyStates.Idle)
            {
                if (IsOnGround())
                {
                    landed = true;
                }
            }

        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            _className = "Ballade";

            Parameters = parameters;

            // Replaces the life of 1 from the constructor with the starting health.
            _life = 28;

            Vector3 position = Vector3.Zero;

            if (parameters is MM25DContentLibBase.SpawnableParameters_Player)
            {
                position = (parameters as MM25DContentLibBase.SpawnableParameters_Player).Position;
            }


            // The controller and its body go in the NCEnemies collision group, even though the tag
            // below marks the owner as a PlayerRobot.
            _newbody = new CharacterController(position, 15, 15, 4.5f, 1, 40, CollisionDefinitions.CollisionGroups.NCEnemies, this);

            _newbody.JumpSpeed = JumpSpeed;

            _newbody.Body.IsAffectedByGravity = false;

            MM25DGame.Instance.PhysicsSystem.Add(_newbody);

            Parameters.mirrored = true;

            // Per-weapon damage multipliers used by TakeDamage. Any damageID not listed uses 1.
            damageChart.Add(damageID.LASERTRIDENT, 0.5f);
            damageChart.Add(damageID.SEARCHSNAKE, 4.5f);
            damageChart.Add(damageID.PHARAOHSHOTM, 0.25f);
            damageChart.Add(damageID.PHARAOHSHOTL, 0.25f);
            damageChart.Add(damageID.TORNADOSHOT, 2f);

            //setup sprite
            _sprite = new SpriteObject(_newbody.Body);
            _sprite.CenterOffsetY = -36.5f;
            _sprite.TextureResizeFactor = 0.3f;
            EntityTag et = new EntityTag();
            et.Owner = this;
            et.Type = EntityTag.EntityType.PlayerRobot;
            _newbody.Body.Tag = et;
            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _newbody.Body.Position = position;
            
            _sprite.AnimationSet = Globals.AnimationSets[_className];


            // A PointOnPlaneJoint with normal (0,0,1) through the spawn position holds the body on
            // that Z plane.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position, new Vector3(0, 0, 1), _newbody.Body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            SetAxis(Orientation.HORIZONTAL);

            // Starting in Teleport makes TakeDamage ignore every hit until the state changes.
            State = EnemyStates.Teleport;

            _weapons.Add(new BalladeBuster());
            Weapon = _weapons[0];

            _weapons[0].AmmoConsumption = 0;

            // Registering as a game component is what makes Update run each frame.
            MM25DGame.Instance.Components.Add(this);


            AffectedByTimeSlow = false;
            Sprite.AffectedByTimeMan = false;
            NewBody.AffectedByTimeStop = false;
        }
        public override float TakeDamage(damageID did, float damage)
        {
            // A return of -1 means the hit was ignored. It is returned while teleporting, while a
            // fade-to-black popup is on top, or while the invulnerability timer from the last hit
            // is still running.
            if (state == EnemyStates.Teleport || state == EnemyStates.TeleportL)
            {
                return -1;
            }

            if(MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp)
            {
                return -1;
            }

            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
            {
                damage *= 1;
            }

            if (_invSoFar > 0)
                return -1;

            float Multiplier = (damageChart.ContainsKey(did)) ? damageChart[did] : 1;
            // The product is rounded up, so a hit always costs at least 1: with damage 2 and
            // SEARCHSNAKE (4.5) that is 9, with PHARAOHSHOTL (0.25) it is 1.
            int damageAmount = (int)Math.Ceiling((damage * Multiplier));
            // Clamping to the range 0 to current life stops health from going negative or rising.
            // For example, 28 life minus 9 gives 19, and 3 minus 9 gives 0.
            _life = MathHelper.Clamp(_life - damageAmount, 0, _life);
            // Each counted hit restarts the invulnerability window at _invTime (500). Further hits
            // during that window return -1.
            _invSoFar = _invTime;
            // The hurt sound and effect play only when the hit isn't fatal. The effect is kept in
            // e so Update can move it with the body.
            if (_life > 0)
            {
                AudioPlayer.PlaySfx("player_hurt");
                e = new ExplosionEffect(NewBody.Body.Position, ExplosionEffect.ExplosionType.RobotHurt, GetOrientation());
            }
            return _life;
        }

        public override void Kill()
        {
            (Weapon as BalladeBuster).ClearProjectiles();
            new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionPlayer, GetOrientation());
            AudioPlayer.PlaySfx("player_die");

            // Projectiles are gathered into a list first and removed afterwards, so Components
            // isn't changed while the foreach walks it.
            ArrayList remove = new ArrayList();
            foreach (var item in MM25DGame.Instance.Components)
            {
                if (item is BalladeBusterProjectile)
                {
                    remove.Add(item);
                }
            }

            for (int i = 0; i < remove.Count; i++)
            {
                ((BalladeBusterProjectile)remove[i]).Remove();
            }

            Remove();
        }
        public override void SolveInput(PlayerInput pinput)
        {
            // With no weapon, nothing is handled, not even movement. When the weapon reports
            // KeepAttacking, it keeps the input and the base movement handling is skipped for that
            // frame.
            if (Weapon != null)
            {
                if (Weapon.SolveInput(pinput) == EnemyStates.KeepAttacking)
                {
                    weap = EnemyStates.KeepAttacking;
                }
                else
                {
                    if (Weapon != null)
                        base.SolveInput(pinput);
                }
            }
        }
    }
}
