/*
 * Enemy that waits closed, periodically opens, fires a fan of four projectiles, then closes again.
 * Init creates an 8-unit box body, a sprite and a Z-plane joint. Each Update activates or removes
 * it by distance to the closest player, then advances the state machine IDLE → RISING → SHOOTING →
 * UNRISING. That machine is driven by animation names and two millisecond timers scaled by
 * Globals.speedPlayer. While the Idle animation plays, the body is in the InvincibleEnemies group
 * and LASERTRIDENT does 0; otherwise it is in NABSEnemies and LASERTRIDENT does 1. Kill drops a
 * random power-up before the base kill.
 */
using System;
using MM25DContentLibBase;
using BEPUphysics.CollisionTests;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.MathExtensions;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;

using Microsoft.Xna.Framework;

namespace MM25D
{
    public class Beak : Robot
    {
        /// <summary>
        /// Milliseconds since the last shot in the current volley; compared against
        /// TIMEBETWEENSHOTS.
        /// </summary>
        float _elapsed;
        Box _body;
        SpawnableParameters_Default _parameters;
        /// <summary>
        /// Idle countdown in milliseconds; the robot opens once it reaches zero or below.
        /// </summary>
        private float _elapsedTime;
        private float TIMEBETWEENSHOTS = 500;
        private float IDLETIME = 1000;
        public Beak()
        {
            distanceActivate = 100;
            state = NeoMetallState.IDLE;

            _className = "Beak";
            _life = 1;
            damageID = damageID.BEAK;
            damageVal = 4f;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            _parameters = parameters as SpawnableParameters_Default;
            _body = new Box(parameters.Position, 8, 8, 8);
            // Starts at 0 and is switched between 0 and 1 in Update by which animation is playing.
            damageChart.Add(damageID.LASERTRIDENT, 0);
            this.UniqueName = parameters.UniqueName;
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -0f;
            _sprite.TextureResizeFactor = 0.3f;

            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false);
            // Holds the box on the plane through its spawn point with normal +Z, keeping its depth
            // fixed.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);

            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);

            setInvertMovement(parameters.inverted);

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            MM25DGame.Instance.Components.Add(this);
            facing = parameters.mirrored;
            Sprite.MirrorHz = facing;
            setInvertMovement(true);
            _elapsedTime = IDLETIME;
        }

        public override void Deactivate(object sender)
        {
            // Removal happens whenever the closest player is farther than distanceDeActivate, even
            // if the robot was never activated.
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }

        public override void Activate(object sender)
        {
            // Activation only ever sets the flag; nothing here clears it, so once a player comes
            // within distanceActivate (100) the robot stays active until removed.
            if (DistanceToClosestPlayer() < distanceActivate)
                _activated = true;
            base.Activate(sender);
        }

        private NeoMetallState state;

        bool facing;

        int currentprojectiles;

        /// <summary>
        /// Activate and Deactivate run every frame before anything else, so an inactive robot does
        /// no damage, counting or shooting.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            Activate(null);
            Deactivate(null);
            if (!_activated)
                return;
            base.Update(gameTime);
            MakeDamage();

            // Vulnerability follows the animation name rather than the state field, so it changes
            // exactly when the Close animation hands over to Idle or Open replaces it.
            if (_sprite.GetAnimSequence().Equals("Idle"))
            {
                _sprite.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
                damageChart[damageID.LASERTRIDENT] = 0;
            }
            else
            {
                _sprite.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                damageChart[damageID.LASERTRIDENT] = 1;
            }

            if (_life <= 0 || MM25DGame.Instance.PhysicsSystem == null)
            {
                Kill();
            }

            // The countdown is only decremented while positive. At 16 ms per frame and speedPlayer
            // 1, the 1000 ms IDLETIME runs out after 63 frames.
            if (_elapsedTime > 0)
            {
                _elapsedTime -= gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            }

            if (state == NeoMetallState.IDLE && _elapsedTime <= 0)
            {
                Sprite.setAnimationSequence("Open", false);
                Sprite.setNextAnimationSequence("Opened");
                state = NeoMetallState.RISING;
            }
            // RISING waits for the Open animation to finish and switch to Opened. Setting _elapsed
            // to TIMEBETWEENSHOTS means the SHOOTING block below, which runs in the same Update,
            // fires the first shot at once.
            if (state == NeoMetallState.RISING)
            {
                if (Sprite.GetAnimSequence().Equals("Opened"))
                {
                    state = NeoMetallState.SHOOTING;
                    _elapsed = TIMEBETWEENSHOTS;
                }
            }
            // UNRISING waits for Close to give way to Idle, then restarts the idle countdown.
            if (state == NeoMetallState.UNRISING)
            {
                if (Sprite.GetAnimSequence().Equals("Idle"))
                {
                    state = NeoMetallState.IDLE;
                    _elapsedTime = IDLETIME;
                }
            }

            if (state == NeoMetallState.SHOOTING)
            {
                // After the fourth shot the volley ends on the next Update: the count resets and
                // the close animation starts, and return skips the rest of this frame.
                if (currentprojectiles >= 4)
                {
                    state = NeoMetallState.UNRISING;
                    currentprojectiles = 0;

                    Sprite.setAnimationSequence("Close", false);
                    Sprite.setNextAnimationSequence("Idle");
                    return;
                }
                _elapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                if (_elapsed >= TIMEBETWEENSHOTS)
                {
                    // The muzzle offset sits 6.5 units in front of the body and 2 up. It lies
                    // along X when the ignored axis is Z and along Z otherwise, with the sign
                    // taken from MirrorHz.
                    Vector3 position = new Vector3(0, 4.5f, 0);
                    if (CurrentIgnoredAxisISZ())
                    {
                        if (_sprite.MirrorHz)
                            position = new Vector3(6.5f, 2f, 0);
                        else
                            position = new Vector3(-6.5f, 2f, 0);
                    }
                    else
                    {
                        if (_sprite.MirrorHz)
                            position = new Vector3(0, 2, -6.5f);
                        else
                            position = new Vector3(0, 2, 6.5f);
                    }
                    NeoMetallProjectile Proj = new NeoMetallProjectile(_sprite.Body.Position + position, 0, Sprite.RotateZ, this);
                    Proj.Damage = 4f;
                    Vector3 dir = Vector3.Zero;
                    float speed = 100;
                    // The volley index picks the vertical part added to the horizontal direction:
                    // full up, slight up (0.1), slight down (-0.1), then full down, giving a fan
                    // from high to low.
                    switch (currentprojectiles)
                    {
                        case 0:
                            {
                                dir = Vector3.Up;
                                break;
                            }
                        case 1:
                            {
                                dir = new Vector3(0, 0.1f, 0);
                                break;
                            }
                        case 2:
                            {
                                dir = new Vector3(0, -0.1f, 0);
                                break;
                            }
                        case 3:
                            {
                                dir = -Vector3.Up;
                                break;
                            }
                    }

                    AudioPlayer.PlaySfx("sniperarmor_shoot");

                    // With inverted movement, MirrorHz fires along -Camera.Right; the other two
                    // branches use the opposite sign for the same MirrorHz.
                    if (InvertMovement())
                    {
                        if (_sprite.MirrorHz)
                            Proj.Shoot(_sprite.Body.Position + position, -MM25DGame.Instance.Camera.Right(this) + dir, speed);
                        else
                            Proj.Shoot(_sprite.Body.Position + position, MM25DGame.Instance.Camera.Right(this) + dir, speed);
                    }
                    else if (CurrentIgnoredAxisISZ())
                    {
                        if (_sprite.MirrorHz)
                            Proj.Shoot(_sprite.Body.Position + position, MM25DGame.Instance.Camera.Right(this) + dir, speed);
                        else
                            Proj.Shoot(_sprite.Body.Position + position, -MM25DGame.Instance.Camera.Right(this) + dir, speed);
                    }
                    else
                    {
                        if (_sprite.MirrorHz)
                            Proj.Shoot(_sprite.Body.Position + position, MM25DGame.Instance.Camera.Right(this) + dir, speed);
                        else
                            Proj.Shoot(_sprite.Body.Position + position, -MM25DGame.Instance.Camera.Right(this) + dir, speed);
                    }

                    // Resetting to zero rather than subtracting TIMEBETWEENSHOTS drops any
                    // overshoot, so the spacing between shots is at least 500 scaled milliseconds.
                    _elapsed = 0;
                    currentprojectiles++;
                }
                MakeDamage();
            }
        }

        /// <summary>
        /// The power-up drop uses the body position, so it must run before base.Kill.
        /// </summary>
        public override void Kill()
        {
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }
    }
}
