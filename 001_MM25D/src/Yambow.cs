/*
 * Moves a flying enemy through a phase machine run by Update. DOWN descends, FAR moves along
 * negative camera right, and CHASE descends at DOWNSPEED until level with the first player.
 * SUICIDE pauses, then dashes at double speed, and the enemy is removed once no longer visible.
 * The ticks counter delays every non-CHASE phase after a switch, and every velocity is scaled by
 * Globals.speedPlayer. Init builds the body, plane joint and facing, and TakeDamage adds a
 * TORNADOSHOT reaction.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.CollisionShapes.ConvexShapes;
using MM25DContentLibBase;
namespace MM25D
{
    public class Yambow : Robot
    {
        public phase _phase = phase.CHASE;
        float pauseElapsed = 0f;
        int pauseTime = 400;
        /// <summary>
        /// Countdown in milliseconds. While it is positive, every phase except CHASE returns early
        /// from Update. Init and each phase switch set it to pauseTime.
        /// </summary>
        public int ticks = 1000;
        /// <summary>
        /// DOWN ends once the body's Y falls below startPos.Y + 1000.
        /// </summary>
        int downDistance = 1000;
        int DOWNSPEED = 70;
        float speed = 80;
        /// <summary>
        /// FAR ends once the body is farDistance past the player along camera right, scaled by that
        /// axis's X component.
        /// </summary>
        int farDistance = 400;
        Box _body;
        Vector3 startPos;

        public enum phase { DOWN, FAR, CHASE, SUICIDE }

        public Yambow()
        {
            _className = "Yambow";
            _life = 3;
            damageID = damageID.YAMBOW;
            damageVal = 3;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            damageChart.Add(damageID.SHADOWBLADE, 3.0f);
            _body = new Box(parameters.Position, 9.5f, 10f, 10f);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            UniqueName = parameters.UniqueName;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -42f;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Fly");

            damageChart.Add(damageID.PHARAOHSHOTS, 1);
            damageChart.Add(damageID.PHARAOHSHOTM, 1);
            damageChart.Add(damageID.PHARAOHSHOTL, 1);
            damageChart.Add(damageID.QUICKBOOMERANG, 1.5f);

            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.Components.Add(this);
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }

            setInvertMovement(parameters.inverted);
            ticks = pauseTime;
            // Facing depends on which side of the first player the enemy spawns: with the Z axis
            // ignored it compares X, otherwise Z. A flip mirrors the sprite and negates speed,
            // which changes the sign of every later move built from speed.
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
            Sprite.DrawOrder += 10;
        }
        public override void Update(GameTime gameTime)
        {
            // Kill is called without returning, so the rest of this update still runs.
            if (_life <= 0)
                Kill();
            if (!_sprite.Visible && _phase == phase.SUICIDE)
                Remove();

            // While MoveUp reports true, all phase logic is skipped.
            if (MoveUp())
                return;

            // CHASE sets its descent every frame and does not wait on ticks.
            if (_phase == phase.CHASE)
                _body.LinearVelocity = new Vector3(0, -1 * DOWNSPEED * Globals.speedPlayer, 0);

            MakeDamage();
            if (ticks > 0 && _phase != phase.CHASE)
            {
                // The ticks countdown uses raw milliseconds, not scaled by speedPlayer.
                ticks -= gameTime.ElapsedGameTime.Milliseconds;
                return;
            }

            if (_phase == phase.DOWN)
            {
                _body.LinearVelocity = new Vector3(0, -1 * speed * Globals.speedPlayer, 0);
                // startPos is taken from the player only while it is still zero, so the first DOWN
                // frame fixes it.
                if (startPos == Vector3.Zero)
                    startPos = MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position;
            }


            if (_body.Position.Y < startPos.Y + downDistance && _phase == phase.DOWN)
            {
                _body.LinearVelocity = -MM25DGame.Instance.Camera.Right(this) * speed * Globals.speedPlayer;
                ticks = pauseTime;
                _phase = phase.FAR;
                return;
            }


            else if (_body.Position.X < MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.X - farDistance * (MM25DGame.Instance.Camera.Right(this).X) && _phase == phase.FAR)
            {
                // For example, with Right.X = 1 this runs once body X is below player X - 400.
                _phase = phase.CHASE;
                ticks = pauseTime;
                Sprite.MirrorHz = true;
                _body.LinearVelocity = new Vector3(0, -1 * speed * Globals.speedPlayer, 0);
                return;
            }

            else if (MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.Y > _body.Position.Y - _body.HalfHeight && _phase == phase.CHASE)
            {
                // CHASE ends when the player's Y exceeds the body's bottom (Y minus HalfHeight).
                // Motion stops and ticks restarts.
                _phase = phase.SUICIDE;
                _body.LinearVelocity = Vector3.Zero;
                ticks = pauseTime;
                return;
            }

            else if (_phase == phase.SUICIDE)
            {
                // SUICIDE first waits out ticks, then needs pauseElapsed, which is scaled by
                // speedPlayer, to pass 400. At speedPlayer 1 that is about 800 ms before the dash.
                pauseElapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                if (pauseElapsed > pauseTime)
                    _body.LinearVelocity = -MM25DGame.Instance.Camera.Right(this) * speed * 2f * Globals.speedPlayer;
            }

            // base.Update runs only on frames that neither switch phase nor wait on ticks.
            base.Update(gameTime);
        }

        public override void Kill()
        {
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }

        public override float TakeDamage(damageID did, float damage)
        {
            // TORNADOSHOT stops the body, sets the sprite offset to +42 and sets IsGoingUp before
            // normal damage applies.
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
