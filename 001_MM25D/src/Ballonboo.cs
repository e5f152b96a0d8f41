/*
 * Ballonboo is an enemy that shuttles between the startPos and endPos of its spawn parameters. It
 * eases its speed up and down over ACCELTIMER at each end, and on each turn it fires a
 * PetitSnakeyProjectile diagonally down toward the closest player's side. Init also spawns a
 * BallonbooBallon tied to it through SetParent. When Ballonboo is killed, it drops a random
 * power-up and tells the balloon to float away. Update first runs activation, MoveUp, death and
 * contact damage, then takes one of three branches chosen by the shoting flag and the current
 * animation.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities.Prefabs;
using MM25D.Weapons;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25DContentLibBase;

namespace MM25D
{
    public class Ballonboo : Robot
    {
        /// <summary>
        /// Milliseconds since the current speed-up or slow-down began, scaled by
        /// Globals.speedPlayer.
        /// </summary>
        private float _elapsedTime;
        private float SPEED = 36;
        /// <summary>
        /// Length of each speed-up and each slow-down, in those scaled milliseconds.
        /// </summary>
        private float ACCELTIMER = 500;

        private bool startSlowdown;

        private BallonbooBallon _ballon;
        private Box _body;
        private EnemyCharacterController _ecc;

        private Vector3 startPos;
        private Vector3 endPos;
        /// <summary>
        /// Direction of travel. It starts false, so the first leg heads back toward startPos.
        /// </summary>
        private bool movingTowardsEnd;

        /// <summary>
        /// Set when a turn finishes. The shot fires on the first frame the animation is back to
        /// Idle.
        /// </summary>
        private bool shoting;

        public SpriteObject Body
        {
            get
            {
                return _sprite;
            }
        }

        public Ballonboo()
        {
            _className = "Ballonboo";
            _life = 3;
            damageID = damageID.BALLONBOO;
            damageVal = 3;
        }

        public override float TakeDamage(damageID did, float damage, object o = null)
        {
            // A tornado shot stops the body, marks it as going up, and passes the same hit to the
            // balloon before the normal damage handling runs.
            if (did == damageID.TORNADOSHOT)
            {
                Sprite.CenterOffsetY = 42;
                Sprite.Body.LinearVelocity = Vector3.Zero;
                IsGoingUp = true;
                _ballon.TakeDamage(did, damage);
            }
            return base.TakeDamage(did, damage);
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // parameters must be a SpawnableParameters_Jamacy. Any other type gives null here, and
            // the next line then throws.
            MM25DContentLibBase.SpawnableParameters_Jamacy param = parameters as MM25DContentLibBase.SpawnableParameters_Jamacy;
            startPos = param.startPos;
            endPos = param.endPos;

            _body = new Box(param.startPos, 10, 10, 10);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            _body.IsAffectedByGravity = false;

            MM25DGame.Instance.PhysicsSystem.Add(_body);

            // The balloon gets its own Default parameters, carrying over only XAxisBounded and
            // UniqueName. Its position comes from this body every frame.
            MM25DContentLibBase.SpawnableParameters_Default t = new MM25DContentLibBase.SpawnableParameters_Default();
            t.ClassName = "BallonbooBallon";
            t.XAxisBounded = parameters.XAxisBounded;
            t.UniqueName = parameters.UniqueName;
            _ballon = new BallonbooBallon();
            _ballon.Init(t);
            _ballon.SetParent(this);

            damageChart.Add(damageID.SHADOWBLADE, 4);

            UniqueName = parameters.UniqueName;
            EntityTag et = new EntityTag();
            et.Owner = this;
            _body.Tag = et;
            // A zero inverse inertia tensor gives the box infinite rotational inertia, so contacts
            // never spin it.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();


            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -45f;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];

            _sprite.setAnimationSequence("Idle", false);

            _ecc = new EnemyCharacterController(_body, _sprite);


            MM25DGame.Instance.Components.Add(this);

            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);
            setInvertMovement(parameters.inverted);
            Sprite.MirrorHz = parameters.inverted;
        }

        public override void Deactivate(Object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
                KillNoPowerUp();
        }

        public override void Update(GameTime gameTime)
        {
            // Activation is checked every frame. Once active, Deactivate kills the enemy without a
            // power-up if the closest player is beyond distanceDeActivate.
            if (!_activated)
            {
                Activate(null);
            }
            if (_activated)
            {
                Deactivate(null);
            }
            
            base.Update(gameTime);
            if (MoveUp())
            {
                return;
            }
            if (_life <= 0)
            {
                Kill();
            }
            MakeDamage();

            // A turn has just finished and the Shoot animation has played back to Idle, so the
            // enemy fires once. The aim point is one unit down and one unit toward the player's
            // side, on X when the orientation value is 0 and on Z otherwise.
            if (shoting && _sprite.GetAnimSequence().Equals("Idle"))
            {
                Vector3 f = ClosestPlayer().Robot.Sprite.Body.Position;

                // The flag is cleared before the on-screen test, so a Ballonboo that turns off
                // screen skips that shot rather than saving it.
                shoting = false;
                if (!Sprite.OnScreen())
                {
                    return;
                }

                if ((int)GetOrientation() == 0)
                {
                    Vector3 pr = Body.Body.Position + new Vector3(1, -1, 0);
                    if (f.X < Body.Body.Position.X)
                        pr = Body.Body.Position + new Vector3(-1, -1, 0);

                    new PetitSnakeyProjectile(_sprite.Body.Position, 0, GetOrientation() == Orientation.DEPTH, this, 50).Shoot(_sprite.Body.Position, pr);
                    AudioPlayer.PlaySfx("sniperarmor_shoot");

                }
                else
                {
                    Vector3 pr = Body.Body.Position + new Vector3(0, -1, 1);
                    if (f.Z < Body.Body.Position.Z)
                        pr = Body.Body.Position + new Vector3(0, -1, -1);
                    new PetitSnakeyProjectile(_sprite.Body.Position, 0, GetOrientation() == Orientation.DEPTH, this, 50).Shoot(_sprite.Body.Position, pr);
                    AudioPlayer.PlaySfx("sniperarmor_shoot");
                }
            }
            else if (!_sprite.GetAnimSequence().Equals("Idle"))
            {
                // While Shoot or any other non-Idle animation plays, the body is held still.
                _body.LinearVelocity = Vector3.Zero;
            }
            else
            {
                // Within 2 units of the current target, the slow-down starts: the timer resets and
                // the frame returns without changing velocity. Because the body spawns at startPos
                // and movingTowardsEnd starts false, the first Idle frame lands here at once.
                if (!startSlowdown && movingTowardsEnd && Vector3.Distance(_sprite.Body.Position, endPos) < 2)
                {
                    _elapsedTime = 0;
                    startSlowdown = true;
                    return;
                }
                else if (!startSlowdown && !movingTowardsEnd && Vector3.Distance(_sprite.Body.Position, startPos) < 2)
                {
                    _elapsedTime = 0;
                    startSlowdown = true;
                    return;
                }




                Vector3 dir = Vector3.Zero;

                // dir becomes the unit vector from startPos to endPos, flipped when heading back
                // toward startPos.
                dir = (endPos - startPos);

                if (!movingTowardsEnd)
                    dir = dir * -1;

                dir.Normalize();

                if (!_sprite.GetAnimSequence().Equals("Idle"))
                {
                    _body.LinearVelocity = Vector3.Zero;
                }
                else
                {
                    _elapsedTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;

                    if (startSlowdown)
                    {
                        // Slow-down eases velocity from full SPEED to zero. At 250 elapsed,
                        // lerpValue is 0.5 and speed is 18 times speedPlayer. Past 1, the body
                        // stops, the Shoot animation starts with Idle queued after it, and the
                        // direction reverses.
                        float lerpValue = _elapsedTime / ACCELTIMER;
                        if (lerpValue > 1.0f)
                        {
                            _body.LinearVelocity = Vector3.Zero;
                            shoting = true;
                            _sprite.setAnimationSequence("Shoot", false);
                            _sprite.setNextAnimationSequence("Idle");
                            movingTowardsEnd = !movingTowardsEnd;
                            startSlowdown = false;
                            _elapsedTime = 0;
                            return;
                        }
                        _body.LinearVelocity = Vector3.Lerp(dir * SPEED, Vector3.Zero, lerpValue) * Globals.speedPlayer;
                        return;
                    }
                    else
                    {
                        // Speed-up uses the same ease from zero to SPEED. The value is capped at
                        // 1, so the body holds full speed until it nears the next end point.
                        float lerpValue = _elapsedTime / ACCELTIMER;
                        if (lerpValue > 1.0f)
                            lerpValue = 1;
                        _body.LinearVelocity = Vector3.Lerp(Vector3.Zero, dir * SPEED, lerpValue) * Globals.speedPlayer;
                    }
                }
            }
        }

        /// <summary>
        /// Base kill runs first, then a random power-up drops at the body, the balloon is released
        /// to float, and finally the sprite is removed.
        /// </summary>
        public override void Kill()
        {
            base.Kill();
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);

            _ballon.ParentDestroyed();
            _sprite.Remove();
        }
    }
}
