/*
 * The Elecn enemy drops from its spawn point, then flies sideways in a bobbing path and fires one
 * discharge when a player comes close. _phase moves from DOWN to MOVE, to SHOOT once, and back to
 * MOVE. ticks holds a 400 ms pause after landing and after firing, during which phase changes and
 * base.Update are skipped. The enemy is removed once it has fired and its sprite is no longer
 * visible. Kill first rolls a random power-up drop. Tornado damage moves the sprite offset and
 * sets IsGoingUp, and MoveUp can then take over the rest of the Update.
 */
using System;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25D.Weapons;
using MM25DContentLibBase;

namespace MM25D
{
    public class Elecn : Robot
    {
        /// <summary>
        /// The drop ends 10 units below this offset: Y below startPos.Y − 23.
        /// </summary>
        int downDistance = -13;
        BEPUphysics.Entities.Prefabs.Box _body;
        int DOWNSPEED = 70;
        int MOVESPEED = 37;
        /// <summary>
        /// Milliseconds per half bob, used as the lerp duration.
        /// </summary>
        int MOVEUPDOWNSPEED = 562;
        bool goingUp = true;
        float speed = 80;
        Vector3 startPos;
        int pauseTime = 400;
        float pauseElapsed = 0;
        Weapons.EightDirBuster weapon;
        float currentUpDownSpeed = 0;
        float YTOP;
        float YDOWN;
        /// <summary>
        /// Init overwrites this with pauseTime, 400.
        /// </summary>
        public int ticks = 1000; //pause time
        int farDistance = 400;
        bool shot = false;
        /// <summary>
        /// Never set in Init, so it starts at DOWN, the enum's first value.
        /// </summary>
        public phase _phase;

        public Elecn()
            : base()
        {
            _className = "Elecn";
            this._life = 1f;
            this.damageID = damageID.ELECN;
            this.damageVal = 4;
        }


        public override void Init(SpawnableParametersBase parameters)
        {
            weapon = new EightDirBuster("Elecn", "Projectile");
            damageChart.Add(damageID.SHADOWBLADE, 3);
            _body = new Box(parameters.Position, 9.5f, 10, 10);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;

            UniqueName = parameters.UniqueName;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            startPos = parameters.Position;

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -42;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false, 0, 0f, -1, true);
            damageChart.Add(damageID.PHARAOHSHOTS, 1);
            damageChart.Add(damageID.PHARAOHSHOTM, 1);
            damageChart.Add(damageID.PHARAOHSHOTL, 1);
            damageChart.Add(damageID.QUICKBOOMERANG, 1.5f);
            
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.Components.Add(this);
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);
            setInvertMovement(parameters.inverted);
            ticks = pauseTime;
            // The direction is decided against Players[0], not the closest player. In side view,
            // an Elecn at or left of that player gets negative speed and flips its sprite.
            if (CurrentIgnoredAxisISZ() && _body.Position.X <= MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.X)
            {
                speed *= -1;
                _sprite.MirrorHz = !_sprite.MirrorHz;
            }
            if (!CurrentIgnoredAxisISZ() && _body.Position.Z >= MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.Z)
            {
                speed *= -1;
                _sprite.MirrorHz = !_sprite.MirrorHz;
            }
            Sprite.DrawOrder = Sprite.DrawOrder + 10;

            // The starting drop speed is −70 × speedPlayer; gravity is added to it by hand in
            // DOWN.
            _body.LinearVelocity = new Vector3(0, -1 * DOWNSPEED * Globals.speedPlayer, 0);
        }

        public override void Update(GameTime gameTime)
        {            
            // Return after Kill so a dead enemy does no more movement or damage.
            if (_life <= 0)
            {
                Kill();
                return;
            }
            weapon.UpdateByOwner(this, gameTime);
            // Only once it has fired; before that an invisible Elecn stays.
            if (!_sprite.Visible && shot)
                Remove();
            // A true result from MoveUp skips all phase logic for this frame.
            if (MoveUp())
                return;
            if (_phase == phase.DOWN)
            {
                _body.LinearVelocity -= AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer;

                _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer *
                                (float)(gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer) * Globals.speedPlayer;
            }

            if (_phase == phase.MOVE)
            {
                // A timer in milliseconds. After 281 ms going up, newY is Lerp(YDOWN, YTOP, 0.5),
                // that is YDOWN + 5. Past 562 ms it snaps to the end and reverses.
                currentUpDownSpeed += gameTime.ElapsedGameTime.Milliseconds;
                // Forward motion is set each frame along the camera's left, or its right when speed
                // was flipped toward the player; Y is then overwritten by the bob.
                _body.LinearVelocity = -MM25DGame.Instance.Camera.Right(this) * MOVESPEED * Math.Sign(speed) * Globals.speedPlayer;

                float newY;
                if (goingUp)
                {
                    if (currentUpDownSpeed <= MOVEUPDOWNSPEED)
                        newY = MathHelper.Lerp(YDOWN, YTOP, currentUpDownSpeed / MOVEUPDOWNSPEED);
                    else
                    {
                        newY = YTOP;
                        goingUp = false;
                        currentUpDownSpeed = 0;
                    }
                }
                else
                {
                    if (currentUpDownSpeed <= MOVEUPDOWNSPEED)
                        newY = MathHelper.Lerp(YTOP, YDOWN, currentUpDownSpeed / MOVEUPDOWNSPEED);
                    else
                    {
                        newY = YDOWN;
                        goingUp = true;
                        currentUpDownSpeed = 0;
                    }
                }
                _body.Position = new Vector3(_body.Position.X, newY, _body.Position.Z);
            }

            MakeDamage();

            if (_phase == phase.MOVE)
            {
                // shot never returns to false after this block, so each Elecn discharges at most
                // once.
                if (!shot && DistanceXZToClosestPlayer() < 5f)
                {
                    _body.LinearVelocity = Vector3.Zero;
                    shot = false;
                    ticks = pauseTime;
                    _phase = phase.SHOOT;
                    _sprite.setAnimationSequence("Attack", false, 0, 0f, -1, true);
                    AudioPlayer.PlaySfx("elecn_discharge");
                    _sprite.setNextAnimationSequence("Idle");
                    // Fires from 12 units up and 2 forward in Z, with a zero target.
                    weapon.Shoot(_body.Position + Vector3.Up * 12 + Vector3.UnitZ * 2, Vector3.Zero);
                    shot = true;
                }
            }

            // MOVE motion above still runs during the pause. In SHOOT the velocity was zeroed and
            // nothing sets it again, so Elecn holds still until the pause ends.
            if (ticks > 0 && _phase != phase.DOWN)
            {
                ticks -= gameTime.ElapsedGameTime.Milliseconds;
                return;
            }

            // On landing, Y is clamped to startPos.Y − 23 and the bob range is set to that height
            // plus 10.
            if (_body.Position.Y < startPos.Y + downDistance - 10 && _phase == phase.DOWN)
            {
                _body.LinearVelocity = Vector3.Zero;
                _body.Position = new Vector3(_body.Position.X, startPos.Y + downDistance - 10, _body.Position.Z);
                ticks = pauseTime;
                _phase = phase.MOVE;
                YTOP = _body.Position.Y + 10;
                YDOWN = _body.Position.Y;
                return;
            }
            else if (_phase == phase.SHOOT && shot && _sprite.GetAnimSequence().Equals("Idle"))
            {
                _phase = phase.MOVE;
            }
            // Reached only on frames with no pause and no landing.
            base.Update(gameTime);
        }

        public override void Kill()
        {
            // The drop is rolled at the body's position before base.Kill runs.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }
        public enum phase
        {
            DOWN,
            MOVE,
            SHOOT
        }

        public override float TakeDamage(damageID did, float damage)
        {
            // Tornado hits also stop the body, set IsGoingUp and flip the sprite offset from −42
            // to 42, on top of the normal damage.
            if (did == damageID.TORNADOSHOT)
            {
                Sprite.CenterOffsetY = 42;
                Sprite.Body.LinearVelocity = Vector3.Zero;
                IsGoingUp = true;
            }
            return base.TakeDamage(did, damage);
        }
    }
}
