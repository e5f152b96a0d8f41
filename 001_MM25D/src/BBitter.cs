/*
 * Runs a ground enemy that hides under a low body box and, when a player comes within range,
 * surfaces and fires one projectile toward them. Init builds a physics body and a head box stacked
 * on top of it, plus a sprite and a plane joint, and registers the enemy as a game component. Each
 * Update then steps a cycle: the idle state with the attack flag set plays the appear animation
 * and counts down to the shot. After the shot the shooting state holds until a post-shot timer
 * runs out, and then a cooldown keeps the next attack from starting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BEPUphysics;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Entities;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.CollisionRuleManagement;

namespace MM25D
{
    public class BBitter : Robot
    {
        /// <summary>
        /// Range to the closest player below which an attack can begin, in the units
        /// DistanceToClosestPlayer returns.
        /// </summary>
        private float DISTANCETOACTIVATE = 75.0f;
        /// <summary>
        /// Countdown in scaled milliseconds that runs only while the "Shooting" animation plays;
        /// the projectile fires once it drops below zero.
        /// </summary>
        private float _elapsed;
        private Box _body;
        private Box _head;
        /// <summary>
        /// Each timer below is reduced by frame milliseconds times Globals.speedPlayer, so with a
        /// factor of 1 and 16 ms frames, 300 lasts about 19 frames.
        /// </summary>
        private float ShootingTime = 300;
        private float IdleTime = 1100;
        private float postShootingTime = 400;
        /// <summary>
        /// True when the enemy sits at or below the player's coordinate on the active axis, meaning
        /// the player is toward the positive side.
        /// </summary>
        private bool dir;
        private MM25DContentLibBase.SpawnableParameters_Default _parameters;
        private NeoMetallState state;
        /// <summary>
        /// Shared timer: it holds the post-shot delay while shooting and the cooldown while idle,
        /// and it must reach zero before a new attack starts.
        /// </summary>
        private float _elapsedTime;
        /// <summary>
        /// Set when an attack is triggered and cleared at the moment of firing, so a trigger is not
        /// repeated while the appear and shoot animations play.
        /// </summary>
        private bool attack;

        public BBitter()
            : base()
        {
            state = NeoMetallState.IDLE;
            _className = "BBitter";
            _life = 2;
            this.damageID = damageID.BBITTER;
            damageVal = 4;
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters )
        {
            _parameters = parameters as MM25DContentLibBase.SpawnableParameters_Default;
            // The body is a flat 10x2x10 box. The head is a 10x10x10 box 5 units above it, and its
            // broad phase is disabled at first so it cannot be hit while the enemy is hidden.
            _body = new Box(parameters.Position, 10, 2, 10 );
            _head = new Box(
                parameters.Position + new Vector3(0,5,0),10,10,10);
            damageChart.Add(damageID.SHADOWBLADE,2);

            UniqueName = parameters.UniqueName;
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _head.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _head.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;

            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.PhysicsSystem.Add(_head);

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -20f;
            _sprite.TextureResizeFactor = 0.3f;

            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle",false,0,0,-1,true);
            // Constrains the body to the plane through its spawn point with normal +Z, so its Z
            // coordinate stays at the spawn value.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if( parameters.XAxisBounded )
            {
                SetAxis(Orientation.DEPTH);
            }
            this.setInvertMovement(parameters.inverted);

            // Both boxes share one tag whose Owner is this enemy, so a collision with either box
            // can be traced back to it.
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            _head.Tag = tag;

            MM25DGame.Instance.Components.Add(this);
        }

        public override void Deactivate(Object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Deactivate may call Remove when every player is farther than distanceDeActivate, and
            // the rest of Update still runs on this frame.
            Deactivate(null);
            base.Update(gameTime);
            _sprite.CenterOffsetY = -28f;
            if (_life <= 0)
            {
                Kill();
            }

            if (_elapsedTime > 0.0f)
            {
                _elapsedTime -= gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            }

            // An attack starts only when the enemy is idle, no attack is pending and the cooldown
            // has ended.
            if (DistanceToClosestPlayer() < DISTANCETOACTIVATE 
                && state == NeoMetallState.IDLE 
                && _elapsedTime <= 0.0f
                && !attack)
            {
                dir = false;
                _elapsed = ShootingTime;
                attack = true;
                // The axis that is compared depends on the orientation. Example: with Z ignored, a
                // body at X=10 and a player at X=20 give dir true, and with no inversion MirrorHz
                // becomes true.
                if (CurrentIgnoredAxisISZ())    
                {
                    if (_body.Position.X <=
                        ClosestPlayer().Robot.Sprite.Body.Position.X)
                    {
                        dir = !dir;
                    }
                }
                else if (_body.Position.Z <=
                    ClosestPlayer().Robot.Sprite.Body.Position.Z)
                {
                    dir = !dir;
                }

                // MirrorHz ends up as dir XOR InvertMovement().
                if (dir)
                {
                    if (InvertMovement())
                    {
                        _sprite.MirrorHz = false;
                    }
                    else
                    {
                        _sprite.MirrorHz = true;
                    }
                }
                else
                {
                    if (InvertMovement())
                    {
                        _sprite.MirrorHz = true;
                    }
                    else
                    {
                        _sprite.MirrorHz = false;
                    }
                }
            }

            if (state == NeoMetallState.IDLE && attack)
            {
                // Queues "Appearing" followed by "Shooting". The shot countdown below runs only
                // after the sprite reaches "Shooting".
                if (_sprite.GetAnimSequence().Equals("Idle"))
                {
                    _sprite.setAnimationSequence("Appearing", false, 0, 0, -1, false);
                    _sprite.setNextAnimationSequence("Shooting");
                }

                if (_sprite.GetAnimSequence().Equals("Shooting"))
                {
                    _elapsed -= gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                    if (_elapsed < 0)
                    {
                        _elapsedTime = postShootingTime;
                        state = NeoMetallState.SHOOTING;
                        // Spawn offset from the body: ±6 along the active horizontal axis and
                        // 12.75 up. Its sign follows MirrorHz and is reversed on the Z axis.
                        Vector3 inicial = new Vector3(0, 4.5f, 0);
                        if (CurrentIgnoredAxisISZ())
                        {
                            if (_sprite.MirrorHz)
                            {
                                inicial = new Vector3(6, 12.75f, 0);
                            }
                            else
                            {
                                inicial = new Vector3(-6, 12.75f, 0);
                            }
                        }
                        else
                        {
                            if (_sprite.MirrorHz)
                            {
                                inicial = new Vector3(0, 12.75f,-6);
                            }
                            else
                            {
                                inicial = new Vector3(0, 12.75f,6);
                            }
                        }
                        attack = false;
                        NeoMetallProjectile proj = new NeoMetallProjectile(_sprite.Body.Position + inicial, 0, Sprite.RotateZ,this);
                        proj.Damage = 4;
                        AudioPlayer.PlaySfx("sniperarmor_shoot");
                        // With inverted movement the direction is the reverse of the non-inverted
                        // cases, which cancels the inversion already folded into MirrorHz.
                        if (InvertMovement())
                        {
                            if (_sprite.MirrorHz)
                            {
                                proj.Shoot(_sprite.Body.Position + inicial, -MM25DGame.Instance.Camera.Right(this));
                            }
                            else
                            {
                                proj.Shoot(_sprite.Body.Position + inicial, MM25DGame.Instance.Camera.Right(this));
                            }

                        }
                        else if (CurrentIgnoredAxisISZ() )
                        {
                            if (_sprite.MirrorHz)
                            {
                                proj.Shoot(_sprite.Body.Position + inicial, MM25DGame.Instance.Camera.Right(this));
                            }
                            else
                            {
                                proj.Shoot(_sprite.Body.Position + inicial, -MM25DGame.Instance.Camera.Right(this));
                            }
                        }
                        else
                        {
                            if (_sprite.MirrorHz)
                            {
                                proj.Shoot(_sprite.Body.Position + inicial, MM25DGame.Instance.Camera.Right(this));
                            }
                            else
                            {
                                proj.Shoot(_sprite.Body.Position + inicial, -MM25DGame.Instance.Camera.Right(this));
                            }
                        }
                    }
                    else
                    {
                        // While waiting to fire, the rest of this frame is skipped, including the
                        // head collision update and both MakeDamage calls.
                        return;
                    }
                }

            }
            // Once the post-shot delay ends, the enemy returns to idle, starts the 1100 cooldown
            // and plays "Disappearing" before "Idle".
            if (state == NeoMetallState.SHOOTING && _elapsedTime <= 0.0f)
            {
                state = NeoMetallState.IDLE;
                _elapsedTime = IdleTime;
                _sprite.setAnimationSequence("Disappearing", false, 0, 0, -1, false);
                _sprite.setNextAnimationSequence("Idle");
            }

            // The head takes part in collisions only while the sprite is not in "Idle", so it can
            // be struck only while surfaced.
            if (_sprite.GetAnimSequence().Equals("Idle"))
            {
                _head.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
            }
            else
            {
                _head.CollisionInformation.CollisionRules.Personal = CollisionRule.Defer;
            }

            MakeDamage();
            // The head box deals contact damage with the same id and value as the body.
            MakeDamage(_head, this.damageID, this.damageVal);
        }

        public override void Kill()
        {
            // Drops a random power-up at the body position before the base kill logic runs.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }
        public override void Remove()
        {
            // The head is removed here only if it is still in the physics space, so a call made
            // after it has left skips that removal.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_head))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(_head);
            }
            base.Remove();
        }
    }
}
