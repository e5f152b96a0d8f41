/*
 * Defines a ground enemy that carries a pole and the pole it leaves behind. Bubukan runs along its
 * movement axis under gravity applied by hand and turns around at walls. When a player comes
 * within 30 units on that axis while it stands on the ground, it plants its pole, jumps, leaves
 * its invincible collision group and spawns a BubukanPole at its position. After landing it turns
 * toward the closest player and keeps running without the pole. The pole is a separate robot that
 * falls under its own hand-applied gravity, deals contact damage, sets its collision pairs to
 * NoBroadPhase and kills itself after two scaled seconds.
 */
using System;
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using Microsoft.Xna.Framework;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.MathExtensions;
using BEPUphysics.Collidables.MobileCollidables;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Collidables;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables.Events;

namespace MM25D
{
    public class Bubukan : Robot
    {
        public SpriteObject Body { get { return _sprite; } }

        private Box _body;
        private EnemyCharacterController _ecc;
        /// <summary>
        /// Running direction: true runs toward the positive axis and false toward the negative
        /// axis; it starts false.
        /// </summary>
        private bool dir;
        /// <summary>
        /// Makes sure the jump and the pole spawn happen only once per enemy.
        /// </summary>
        private bool hasJumped;
        private SpriteObject Shead;
        private float SPEED = 90;
        private float ADDITIONALGRAVITY = 10;
        private float JUMPPOWER = 300;
        /// <summary>
        /// Debounces HitWall so that a wall reported on two consecutive frames causes only one
        /// turn.
        /// </summary>
        private bool justChangedDir;
        /// <summary>
        /// Cleared when the pole is planted, so the enemy vaults at most once.
        /// </summary>
        private bool hasPole = true;

        public Bubukan()
            : base()
        {
            _className = "Bubukan";
            _life = 4;
            this.damageID = MM25D.damageID.BUBUKAN;
            damageVal = 4;
        }

        public override void Deactivate(object sender)
        {
            // Removes the enemy once the closest player is farther away than the base deactivation
            // distance.
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // With both limits at float.MaxValue, the Activate override passes for any finite
            // distance.
            this.XdistanceActivate = float.MaxValue;
            this.YdistanceActivate = float.MaxValue;
            // Engine gravity is off for this body; each frame Update subtracts this upward vector
            // and adds scaled engine gravity.
            AdditionalGravity = new Vector3(0, ADDITIONALGRAVITY, 0);
            dir = false;
            _body = new Box(parameters.Position, 10, 15, 8);
            // The body stays in the InvincibleEnemies group until the jump moves it to NCEnemies.
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            // A mass of 40 makes the body dynamic, so it responds to contacts and to the velocity
            // changes made in Update.
            _body.BecomeDynamic(40);
            _body.IsAffectedByGravity = false;

            damageChart.Add(MM25D.damageID.MEGABUSTER, 1);
            damageChart.Add(MM25D.damageID.TIMEBUSTER, 1);
            damageChart.Add(MM25D.damageID.STARCRASH, 1);
            damageChart.Add(MM25D.damageID.QUICKBOOMERANG, 1);
            damageChart.Add(MM25D.damageID.SEARCHSNAKE, 1);
            damageChart.Add(MM25D.damageID.TORNADOSHOT, 1);
            // ShadowBlade and the two larger Pharaoh shots deal double damage, and the small
            // Pharaoh shot deals 1.5 times damage.
            damageChart.Add(MM25D.damageID.SHADOWBLADE, 2);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTS, 1.5f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTM, 2);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTL, 2);
            damageChart.Add(MM25D.damageID.LASERTRIDENT, 1);

            MM25DGame.Instance.PhysicsSystem.Add(_body);
            this.UniqueName = parameters.UniqueName;

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            // A zero inverse inertia tensor keeps the box upright on contacts.
            _body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -37;
            _sprite.TextureResizeFactor = .3f;
            _sprite.MirrorHz = dir;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("RunWithPole", false, 0, 0, 2, true);
            _ecc = new EnemyCharacterController(_body, _sprite);

            MM25DGame.Instance.Components.Add(this);
            // Holds the body on the plane through its spawn point with a Z normal.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (parameters.XAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
            }
            this.setInvertMovement(parameters.inverted);
        }

        public override void Activate(object sender)
        {
            // Only the axis the enemy moves along counts, together with Y: X when Z is the ignored
            // axis, otherwise Z.
            if (this.CurrentIgnoredAxisISZ())
            {
                _activated = XdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
            }
            else
            {
                _activated = ZdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (!_activated)
            {
                Activate(null);
            }

            if (_activated)
            {
                Deactivate(null);
            }

            base.Update(gameTime);
            // The first term removes AdditionalGravity times speedPlayer squared on every frame
            // whatever the frame time; the second adds engine gravity times the frame's seconds
            // times speedPlayer cubed.
            _body.LinearVelocity -= AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer;
            _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * ((float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer) * Globals.speedPlayer;

            // Falling below a height of -500 also counts as a death.
            if (_life <= 0 || _body.Position.Y < -500)
            {
                this.Kill();
            }

            if (!_activated)
            {
                return;
            }

            // Caps the falling speed at 120.
            if (_body.LinearVelocity.Y < -120)
            {
                this._body.LinearVelocity = new Vector3(this._body.LinearVelocity.X, -120, this._body.LinearVelocity.Z);
            }

            // Goes through every current collision pair of the body, both to hurt players and to
            // undo sinking into stage blocks.
            foreach (CollidablePairHandler current in _body.CollisionInformation.Pairs)
            {
                if (current.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) ||
                    current.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                {
                    Collidable entry = (current.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? current.BroadPhaseOverlap.EntryA : current.BroadPhaseOverlap.EntryB) as Collidable;
                    // Takes whichever entry of the pair is not this body and matches it to a
                    // player by entity tag; each matched player takes 4 BUBUKAN damage on every
                    // frame the overlap lasts.
                    EntityCollidable colider = (((current.BroadPhaseOverlap.EntryA == _body.CollisionInformation) ? current.BroadPhaseOverlap.EntryB : current.BroadPhaseOverlap.EntryA) as Collidable) as EntityCollidable;

                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {
                        if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(colider.Entity.Tag))
                        {
                            MM25DGame.Instance.Players[i].Robot.TakeDamage(MM25D.damageID.BUBUKAN, 4);
                        }
                    }
                }

                foreach (ContactInformation contactInfo in current.Contacts)
                {
                    // Only exactly vertical contact normals are handled, so contacts on slopes or
                    // walls are skipped.
                    if (contactInfo.Contact.Normal == Vector3.Up || contactInfo.Contact.Normal == Vector3.Down)
                    {
                        if (current.CollisionRule == CollisionRule.Normal)
                        {
                            if (current.CollidableA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                                current.CollidableB.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                            {
                                // A contact below the centre that penetrates more than 1 lifts the
                                // body so its bottom sits above the contact; for example, a
                                // contact at Y 0 with depth 2 and height 15 gives a new Y of 0 + 2
                                // + 7.5 = 9.5.
                                if (contactInfo.Contact.Position.Y < _body.Position.Y && contactInfo.Contact.PenetrationDepth > 1f)
                                {
                                    _body.Position = new Vector3(_body.Position.X, contactInfo.Contact.Position.Y + contactInfo.Contact.PenetrationDepth + _body.Height / 2, _body.Position.Z);
                                }
                            }
                        }
                    }
                }
            }

            // While a wall keeps being reported, the first frame flips the direction, the second
            // only clears the flag, and a third would flip the direction again.
            if (this._ecc.HitWall(false))
            {
                if (!justChangedDir)
                {
                    dir = !dir;
                    justChangedDir = true;
                }
                else
                {
                    justChangedDir = false;
                }
            }

            // With SPEED 90, speedPlayer 1 and dir false, this gives -90.
            Vector2 horSpeed = new Vector2(SPEED * Globals.speedPlayer, 0) * (dir ? 1 : -1);

            // The horizontal speed goes to X when Z is the ignored axis, otherwise to Z; the other
            // horizontal component is zeroed and the vertical speed is kept.
            if (CurrentIgnoredAxisISZ())
            {
                this._body.LinearVelocity = new Vector3(horSpeed.X, this._body.LinearVelocity.Y, 0);
            }
            else
            {
                this._body.LinearVelocity = new Vector3(0, this._body.LinearVelocity.Y, horSpeed.X);
            }

            if (this._body.LinearVelocity.Y < -150)
            {
                this._body.LinearVelocity = new Vector3(this._body.LinearVelocity.X, -150, this._body.LinearVelocity.Z);
            }

            // The mirroring flips when movement is inverted.
            if (InvertMovement())
            {
                _sprite.MirrorHz = !dir;
            }
            else
            {
                _sprite.MirrorHz = dir;
            }

            // The enemy stands still while the Plant animation plays, overriding the run speed set
            // above.
            if (_sprite.GetAnimSequence().Equals("Plant"))
            {   
                this._body.LinearVelocity = Vector3.Zero;
            }

            // The vault is triggered within 30 units on the movement axis, and only while the
            // enemy still has its pole and stands on the ground; the Plant animation then chains
            // into Jumping.
            if ((CurrentIgnoredAxisISZ() && XdistanceToClosestPlayer() < 30) || (!CurrentIgnoredAxisISZ() && ZdistanceToClosestPlayer() < 30))
            {
                if ((hasPole) && (_ecc.OnGround()))
                {
                    hasPole = false;
                    _sprite.setAnimationSequence("Plant", false, 0, 0, -1, true);
                    _sprite.setNextAnimationSequence("Jumping");
                }
            }

            // On the first frame of Jumping the enemy jumps once, moves to NCEnemies and spawns a
            // pole named after itself with "pole" appended.
            if ((_sprite.GetAnimSequence().Equals("Jumping")) && (!hasJumped))
            {
                hasJumped = true;
                this._ecc.Jump(JUMPPOWER * Globals.speedPlayer, false);
                _sprite.setAnimationSequence("Jumping", false, 0, 0, -1, true);
                _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
                BubukanPole p = new BubukanPole();
                p.Init(_sprite.Body.Position, UniqueName + "pole");
            }

            // Landing is detected while still in Jumping, on the ground and with a vertical speed
            // under 10. dir becomes true when the player lies at the greater coordinate, so the
            // enemy runs toward them, and switching to RunWithoutPole stops this check from
            // matching again.
            if ((_sprite.GetAnimSequence().Equals("Jumping")) && (_ecc.OnGround()) && (_body.LinearVelocity.Y < 10))
            {
                if (CurrentIgnoredAxisISZ())
                {
                    dir = (_sprite.Body.Position.X - ClosestPlayer().Robot.Sprite.Body.Position.X > 0) ? false : true;
                }
                else
                {
                    dir = (_sprite.Body.Position.Z - ClosestPlayer().Robot.Sprite.Body.Position.Z > 0) ? false : true;
                }
                _sprite.setAnimationSequence("RunWithoutPole", false, 0, 0, 2, true);

            }
        }

        /// <summary>
        /// Drops a random power-up at the body's position after the base kill handling.
        /// </summary>
        public override void Kill()
        {
            base.Kill();
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }

        /// <summary>
        /// Disposes the Shead sprite, when one exists, before the base removal.
        /// </summary>
        public override void Remove()
        {
            if (Shead != null)
            {
                Shead.Dispose();
            }
            base.Remove();
        }
    }

    public class BubukanPole : Robot
    {
        private Box _body;
        private EnemyCharacterController _ecc;
        /// <summary>
        /// Scaled milliseconds since Init, compared against targetTime.
        /// </summary>
        private float elapsedTime;
        private float targetTime = 2000;

        public BubukanPole()
            : base()
        {
            _className = "BubukanPole";
            _life = 1000;
        }

        /// <summary>
        /// The spawn-parameter path does nothing; the pole is set up only through the overload that
        /// takes a position and a name.
        /// </summary>
        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {

        }

        public void Init(Vector3 position, String uniquename)
        {
            this.XdistanceActivate = float.MaxValue;
            this.YdistanceActivate = float.MaxValue;

            // A zero multiplier means damage of the Bubukan type does nothing to the pole.
            damageChart.Add(MM25D.damageID.BUBUKAN, 0);
            damageVal = 2;

            // The five-argument box has a mass of 10, so the body is dynamic.
            _body = new Box(position, 10, 10, 10, 10);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            this.UniqueName = uniquename;

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            _body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
            _body.IsAffectedByGravity = false;
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -37;
            _sprite.TextureResizeFactor = .3f;
            _sprite.AnimationSet = Globals.AnimationSets["Bubukan"];
            _sprite.setAnimationSequence("Pole", false, 0, 0, -1, true);
            _ecc = new EnemyCharacterController(_body, _sprite);

            MM25DGame.Instance.Components.Add(this);

            // New pairs are set to NoBroadPhase as soon as they are detected, and Update repeats
            // this for every pair that exists.
            _sprite.Body.CollisionInformation.Events.DetectingInitialCollision += new DetectingInitialCollisionEventHandler<EntityCollidable>(inCollition);
        }

        void inCollition(EntityCollidable sender, BroadPhaseEntry other, NarrowPhasePair pair)
        {
            pair.CollisionRule = CollisionRule.NoBroadPhase;
        }

        public override void Update(GameTime gameTime)
        {
            // Only the scaled engine gravity is added, with no constant extra term as in Bubukan,
            // and it is applied before base.Update.
            _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * ((float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer) * Globals.speedPlayer;
            base.Update(gameTime);

            if (_life <= 0)
            {
                this.Kill();
            }

            // Frame time is scaled by speedPlayer, so at a speedPlayer of 0.5 the 2000 target is
            // reached after 4000 real milliseconds.
            elapsedTime += (gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer);
            if (elapsedTime > targetTime)
            {
                this.Kill();
            }

            // Deals contact damage on every frame until the pole is killed.
            this.MakeDamage();

            foreach (CollidablePairHandler current in _body.CollisionInformation.Pairs)
            {
                current.CollisionRule = CollisionRule.NoBroadPhase;
            }
        }
    }
}
