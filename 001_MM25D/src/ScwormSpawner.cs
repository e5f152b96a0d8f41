/*
 * A stationary enemy that emits Scworms. Once activated, Update counts a timer down, scaled by
 * Globals.speedPlayer. When the timer is below zero and fewer than MAXINSTANCES worms are alive,
 * it starts the "Spawn" animation. When that animation reaches frame 3, it creates and initializes
 * a Scworm with matching axis and inversion, records it, resets the timer and returns to "Idle".
 * Each Scworm calls DeleteScWorm on removal, which keeps the live list accurate. Every activated
 * frame it also damages any player whose body overlaps it, and once activated it removes itself
 * when the closest player is beyond distanceDeActivate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Collidables;
using MM25DContentLibBase;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.MathExtensions;

namespace MM25D
{
    public class ScwormSpawner : Robot
    {
        /// <summary>
        /// Countdown in scaled milliseconds until the next spawn may start.
        /// </summary>
        float _elapsedTime;
        private Box _body;
        public SpriteObject Body { get { return _sprite; } }
        private float SPEEDGENERATION = 400;
        /// <summary>
        /// Compared against the live list's Count, so at most three worms at once.
        /// </summary>
        private float MAXINSTANCES = 3;
        /// <summary>
        /// Live worms; entries are added on spawn and taken out by DeleteScWorm.
        /// </summary>
        System.Collections.ArrayList scworms = new System.Collections.ArrayList();
        public ScwormSpawner()
            : base()
        {
            _className = "ScwormSpawner";
            _life = 3f;
            // Starting full means the first spawn waits one whole period after activation.
            _elapsedTime = SPEEDGENERATION;
            damageID = damageID.SCWORMSPAWNER;
            damageVal = 2f;
        }
        public override void Init(SpawnableParametersBase parameters)
        {
            XdistanceActivate = float.MaxValue;
            YdistanceActivate = float.MaxValue;
            // Unlike a Scworm's box, this one is never made dynamic.
            _body = new Box(parameters.Position, 8, 8, 8);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            damageChart.Add(damageID.SEARCHSNAKE, 3);
            damageChart.Add(damageID.TORNADOSHOT, 0.5f);
            UniqueName = parameters.UniqueName;
            EntityTag et = new EntityTag();
            et.Owner = this;
            _body.Tag = et;
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -54;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false);

            MM25DGame.Instance.Components.Add(this);

            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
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
        }
        /// <summary>
        /// Called from Scworm.Remove.
        /// </summary>
        public void DeleteScWorm(Scworm s) { scworms.Remove(s); }
        public override void Activate(object sender)
        {
            if (CurrentIgnoredAxisISZ())
            {
                _activated = XdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate ? true : false;
            }
            else
            {
                _activated = ZdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate ? true : false;
            }
        }
        public override void Deactivate(object sender)
        {
            // Runs every frame once activated, so walking away removes the spawner.
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }
        public override void Update(GameTime gameTime)
        {
            if (!_activated) { Activate(null); }
            else { Deactivate(null); }
            base.Update(gameTime);
            if (_life <= 0)
            {
                Kill();
            }
            if (!_activated)
            {
                return;
            }
            // Example: a 16 ms frame at speedPlayer 1 takes 400 to 384, so about 25 frames pass
            // before a spawn.
            _elapsedTime -= gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            if (_elapsedTime < 0&&scworms.Count<MAXINSTANCES)
            {
                Sprite.setAnimationSequence("Spawn", false);            }
            // Resetting the timer and switching back to "Idle" in the same step keeps frame 3 from
            // spawning twice.
            if (Sprite.GetAnimSequence().Equals("Spawn")&&Sprite.currentFrame==3)
            {
                _elapsedTime = SPEEDGENERATION;
                SpawnableParameters_Default param = new SpawnableParameters_Default();
                param.ClassName = "Scworm";
                // The worm starts 5 units above the spawner.
                param.Position = Sprite.Body.Position+new Vector3(0, 5, 0);
                // Names come from the current count, for example "scworm0" when none are alive.
                param.UniqueName = "scworm"+scworms.Count;
                // Depth mode is passed through XAxisBounded, which makes Scworm.Init call
                // SetAxis(DEPTH).
                if(CurrentIgnoredAxisISZ())
                    param.XAxisBounded = false;
                else
                    param.XAxisBounded = true;
                param.inverted = InvertMovement();
                // Passing this lets the worm report its removal back here.
                Scworm sc = new Scworm(this);
                sc.Init(param);
                scworms.Add(sc);
                Sprite.setAnimationSequence("Idle", false);
            }
                // Contact damage: for each pair involving the Player group, the other entry is
                // matched by tag against every player's body. A match deals 2 damage each frame
                // the overlap lasts.
                foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair in _body.CollisionInformation.Pairs)
                {
                    if (pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) ||
                        pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                    {
                        Collidable col = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB) as Collidable;
                        {
                            // Chooses whichever entry is not this spawner's own collidable.
                            BEPUphysics.Collidables.MobileCollidables.EntityCollidable entityCol =
                                (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA as Collidable)
                                as BEPUphysics.Collidables.MobileCollidables.EntityCollidable;
                            for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                            {
                                if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(entityCol.Entity.Tag))
                                {
                                    MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID.SCWORMSPAWNER, 2f);
                                }

                            }
                        }
                    }
                }

        }
        public override void Kill()
        {
            base.Kill();
            // The drop uses the body position after base.Kill has run.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }
    }
}
