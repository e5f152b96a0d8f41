/*
 * Runs a burrowing enemy that rises out of the ground, walks toward the nearest player for a
 * limited time, then sinks back and removes itself. Init builds a rotation-locked physics box,
 * faces the sprite toward the closest player and randomly picks one of two walking speeds. Update
 * drives a three-state machine of RISE, WALK and DIG. It puts the body in the InvincibleEnemies
 * group while underground and in NCEnemies while walking. Remove tells the owning spawner, so the
 * spawner's count of live instances drops.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.NarrowPhaseSystems.Pairs;
#endregion


namespace MM25D
{
    public class Sasoreenu : Robot
    {
        /// <summary>
        /// Milliseconds spent walking, scaled by Globals.speedPlayer and compared against LIFETIME.
        /// </summary>
        float _elapsed;
        int  LIFETIME = 2000;
        /// <summary>
        /// Height above the spawn point that RISE climbs to and DIG sinks back through.
        /// </summary>
        float INCREMENT = 20f;
        float startY;
        float YSPEED = 40f;
        float WALKINGSPEED = 40f;
        float WALKINGSPEED2 = 75f;
        SasoreenuSpawner spawner;
        /// <summary>
        /// True selects WALKINGSPEED (40) and false selects WALKINGSPEED2 (75).
        /// </summary>
        bool walkspeedtouse;


        Box _body;
        new public SpriteObject Body { get { return _sprite; } }
        EnemyCharacterController _ecc;
        SasoreenuState _State;


        /// <summary>
        /// The spawner is kept so that Remove can take this instance out of the spawner's list.
        /// </summary>
        public Sasoreenu(SasoreenuSpawner spawner)
        {
           
            _className = "Sasoreenu";
            _life = 4f;
            damageID = damageID.SASOREENU;
            damageVal = 4;
            this.spawner = spawner;
            
        }


        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // With both thresholds at float.MaxValue, Activate succeeds for any finite distance,
            // so the enemy acts from its first Update.
            XdistanceActivate = float.MaxValue;
            YdistanceActivate = float.MaxValue;

            _State = SasoreenuState.RISE;

            _body = new Box(parameters.Position, 12f, 13f, 12f);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;

            // Target height for RISE. DIG removes the enemy once it drops below startY -
            // INCREMENT, which is the spawn height again.
            startY = parameters.Position.Y + INCREMENT;

            MM25DGame.Instance.PhysicsSystem.Add(_body);


            damageChart.Add(damageID.SEARCHSNAKE, 4f);
            damageChart.Add(damageID.QUICKBOOMERANG, 2f);
            damageChart.Add(damageID.SHADOWBLADE, 2f);
            damageChart.Add(damageID.PHARAOHSHOTS, 1.5f);
            damageChart.Add(damageID.PHARAOHSHOTM, 2f);
            damageChart.Add(damageID.PHARAOHSHOTL, 2f);
            damageChart.Add(damageID.STARCRASH, 1f);
            damageChart.Add(damageID.LASERTRIDENT, 0.5f);





            UniqueName = parameters.UniqueName;
            _body.Tag = new EntityTag { Owner = this };

            // A zero inverse inertia tensor gives the box infinite rotational inertia, so
            // collisions never turn it.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(
                                                                                            0, 0, 0,
                                                                                            0, 0, 0,
                                                                                            0, 0, 0);

            _sprite = new SpriteObject(_body);


            _sprite.CenterOffsetY = -30f;
            _sprite.TextureResizeFactor = 0.3f;

            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Dig", false, 0, 0f, -1, true);


            MM25DGame.Instance.Components.Add(this);

            //Joints
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);


            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }

            setInvertMovement(parameters.inverted);

            if (InvertMovement())
            {
                _sprite.MirrorHz = false;
            }
            else
            {
                _sprite.MirrorHz = true;
            }

            _ecc = new EnemyCharacterController(_body, _sprite);

            // Replaces the facing just set from the inverted flag. On the X axis, MirrorHz becomes
            // true when the player has the larger X, and a mirrored sprite walks in +X.
            if (CurrentIgnoredAxisISZ())
            {
                _sprite.MirrorHz = _sprite.Body.Position.X - ClosestPlayer().Robot.Sprite.Body.Position.X > 0 ? false : true;
            }
            else
            {
                _sprite.MirrorHz = _sprite.Body.Position.Z - ClosestPlayer().Robot.Sprite.Body.Position.Z > 0 ? false : true;
            }

            // On the Z axis the result is flipped, so MirrorHz is true when the player has the
            // smaller Z, which matches the -Z walk of a mirrored sprite.
            if(!CurrentIgnoredAxisISZ())
            {
                _sprite.MirrorHz = !_sprite.MirrorHz;
            }

            // gen.Next(0, 2) returns 0 or 1, and 1 maps to false, so each speed is chosen about
            // half the time.
            System.Random gen = new Random();

            walkspeedtouse = gen.Next(0, 2) == 1 ? false : true;



        }

        public override void Activate(object sender)
        {
            if (CurrentIgnoredAxisISZ())
            {
                _activated = XdistanceToClosestPlayer() < XdistanceActivate
                            && YdistanceToClosestPlayer() < YdistanceActivate;
            }
            else
            {
                _activated = ZdistanceToClosestPlayer() < XdistanceActivate
                        && YdistanceToClosestPlayer() < YdistanceActivate;
            }
        }

        /// <summary>
        /// base.Update and the death check run even before activation. MakeDamage, the contact scan
        /// and the state machine run only once the enemy is activated.
        /// </summary>
        public override void Update(GameTime gameTime)
        {

            if (!_activated)
            {
                Activate(null);
            }

            bool tile = false;


            base.Update(gameTime);

            if (_life <= 0)
            {
                Kill();
            }

            if (!_activated)
            {
                return;
            }

            MakeDamage();

            // tile records contact with any StageBlock body this frame. Only WALK reads it, where
            // it ends the walk early.
            foreach (CollidablePairHandler pair in _body.CollisionInformation.Pairs)
            {
                if (pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock) ||
                    pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock))
                {

                    tile = true;
                }
            }

            switch (_State)
            {
                case SasoreenuState.RISE:
                    _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
                    _sprite.setAnimationSequence("Dig", false, 0, 0f, -1, true);
                    // Climbs at YSPEED until passing startY, then snaps to exactly startY. For
                    // example, a spawn Y of 100 gives a walk at 120.
                    _body.LinearVelocity = new Vector3(0f, YSPEED * Globals.speedPlayer, 0f);

                    if (_body.Position.Y > startY)
                    {
                        _body.Position = new Vector3(_body.Position.X, startY, _body.Position.Z);
                        _State = SasoreenuState.WALK;

                        // Faces the closest player again at the moment the walk starts, because
                        // the player can move during the rise.
                        if (CurrentIgnoredAxisISZ())
                        {
                            _sprite.MirrorHz = _sprite.Body.Position.X - ClosestPlayer().Robot.Sprite.Body.Position.X > 0 ? false : true;
                        }
                        else
                        {
                            _sprite.MirrorHz = _sprite.Body.Position.Z - ClosestPlayer().Robot.Sprite.Body.Position.Z < 0 ? false : true;
                        }


                        // Three dust effects mark the breakout. They sit at the center and above
                        // and below it by the box's half height plus fixed offsets, and each has
                        // its own last float argument.
                        if (Sprite.MirrorHz)
                        {
                            new ExplosionEffect(Body.Body.Position, ExplosionEffect.ExplosionType.SasoreenuDust, GetOrientation(), 200f);

                            new ExplosionEffect(Body.Body.Position + new Vector3(0, (Body.Body as Box).HalfHeight, 0) + new Vector3(1, -23, -20), ExplosionEffect.ExplosionType.SasoreenuDust, GetOrientation(), 0f);

                            new ExplosionEffect(Body.Body.Position - new Vector3(0, (Body.Body as Box).HalfHeight, 0) + new Vector3(3, 3, 5), ExplosionEffect.ExplosionType.SasoreenuDust, GetOrientation(), 100f);

                        }
                        else
                        {
                            new ExplosionEffect(Body.Body.Position, ExplosionEffect.ExplosionType.SasoreenuDust, GetOrientation(), 200f);

                            new ExplosionEffect(Body.Body.Position + new Vector3(0, (Body.Body as Box).HalfHeight, 0) + new Vector3(1, -23, -20), ExplosionEffect.ExplosionType.SasoreenuDust, GetOrientation(), 0f);
                            new ExplosionEffect(Body.Body.Position - new Vector3(0, (Body.Body as Box).HalfHeight, 0) + new Vector3(3, 3, 5), ExplosionEffect.ExplosionType.SasoreenuDust, GetOrientation(), 100f);
                        }



                        

                    }
                    break;
                case SasoreenuState.WALK:
                    _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
                    _sprite.setAnimationSequence("Move", false, 0, 0f, -1, true);
                    // Walking time accumulates only in this state. Once it reaches LIFETIME 2000
                    // the enemy heads back underground.
                    _elapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;

                    // When the ignored axis is Z the enemy walks along X, otherwise along Z. In
                    // both cases the sign follows MirrorHz from the facing logic.
                    if (CurrentIgnoredAxisISZ())
                    {
                        if (walkspeedtouse)
                        {
                            _body.LinearVelocity = new Vector3(_sprite.MirrorHz ? WALKINGSPEED : -WALKINGSPEED, 0, 0) * Globals.speedPlayer;
                        }
                        else
                        {
                            _body.LinearVelocity = new Vector3(_sprite.MirrorHz ? WALKINGSPEED2 : -WALKINGSPEED2, 0, 0) * Globals.speedPlayer;
                        }
                    }
                    else
                    {
                        if (walkspeedtouse)
                        {
                            _body.LinearVelocity = new Vector3(0, 0, _sprite.MirrorHz ? -WALKINGSPEED : WALKINGSPEED) * Globals.speedPlayer;
                        }
                        else
                        {
                            _body.LinearVelocity = new Vector3(0, 0, _sprite.MirrorHz ? -WALKINGSPEED2 : WALKINGSPEED2) * Globals.speedPlayer;
                        }
                    }



                    // Running out of time or touching a StageBlock body ends the walk.
                    if (_elapsed >= LIFETIME || tile)
                    {

                        new  ExplosionEffect(Body.Body.Position, ExplosionEffect.ExplosionType.SasoreenuDust, GetOrientation(), 0f);

                        new ExplosionEffect(Body.Body.Position + new Vector3(0, (Body.Body as Box).HalfHeight, 0) + new Vector3(1, -23, -20), ExplosionEffect.ExplosionType.SasoreenuDust, GetOrientation(), 100f);
                        new ExplosionEffect(Body.Body.Position - new Vector3(0, (Body.Body as Box).HalfHeight, 0) + new Vector3(3, 3, 5), ExplosionEffect.ExplosionType.SasoreenuDust, GetOrientation(), 200f);



                        _State = SasoreenuState.DIG;
                    }
                    break;
                case SasoreenuState.DIG:
                    _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
                    _sprite.setAnimationSequence("Dig", false, 0, 0f, -1, true);
                    // Sinks at the same YSPEED used for rising. Since startY is spawn Y + 20, the
                    // enemy drops 20 units below its walking height before Remove.
                    _body.LinearVelocity = new Vector3(0f, -YSPEED, 0f) * Globals.speedPlayer;

                    if (_body.Position.Y < (startY - INCREMENT))
                    {
                        Remove();
                    }
                    break;




            }

        }

        /// <summary>
        /// Drops a random power-up at the body position after the base kill logic.
        /// </summary>
        public override void Kill()
        {
            base.Kill();
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }

        /// <summary>
        /// Unregisters from the spawner first, which frees a slot under its instance cap, and then
        /// runs the base removal.
        /// </summary>
        public override void Remove()
        {
            spawner.DeleteSasoreenu(this);
            base.Remove();
        }

    }
}
