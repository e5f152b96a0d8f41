/*
 * Implements a flying enemy that drops a head projectile onto the player. Potton moves
 * horizontally along the active axis and reverses at walls. Once the player is within 5 units
 * along that axis, it plays DropHead while standing still, then spawns a PottonHead below itself
 * when FlyWithNoHead starts. PottonHead is a separate robot registered on its own: it falls under
 * a custom pull, hurts any player it pairs with, and dies on a stage block or the ground. Both
 * remove themselves when a pair forms with an entity tagged MegaSnakey, and a tornado-shot hit
 * sends Potton into its upward state.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.MathExtensions;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace MM25D
{
    public class Potton : Robot
    {
        /// <summary>
        /// Horizontal speed, scaled by Globals.speedPlayer in Update.
        /// </summary>
        private float SPEED = 35;
        private Box _body;
        private EnemyCharacterController _ecc;
        private bool dir;
        /// <summary>
        /// hasHead and thrownHead latch the drop sequence, so the animation switch and the head
        /// spawn each happen once per Potton.
        /// </summary>
        private bool hasHead = true;
        /// <summary>
        /// Contact damage after the head is dropped; damageVal is set to this value when the drop
        /// starts.
        /// </summary>
        private float DAMAGESHELL = 2;
        private bool thrownHead;
        private SpriteObject Shead;

        public SpriteObject Body
        {
            get { return _sprite; }
        }

        public Potton()
            : base()
        {
            _className = "Potton";
            _life = 1;
            this.damageID = damageID.POTTON;
            damageVal = 2;
        }

        /// <summary>
        /// A tornado shot stops the body, moves the sprite offset to +42 and raises IsGoingUp
        /// before normal damage handling runs. Update then returns early whenever MoveUp reports
        /// true.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            if (did == damageID.TORNADOSHOT)
            {
                Sprite.CenterOffsetY = 42;
                Sprite.Body.LinearVelocity = Vector3.Zero;
                IsGoingUp = true;
            }
            return base.TakeDamage(did, damage);
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // MaxValue thresholds let Activate succeed for any finite distance, so this enemy is
            // active from its first update.
            this.XdistanceActivate = float.MaxValue;
            this.YdistanceActivate = float.MaxValue;
            dir = false;
            // A 10×10×10 box with mass 10. Engine gravity is turned off, which lets it fly.
            _body = new Box(parameters.Position, 10f, 10f, 10f);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _body.BecomeDynamic(10f);
            _body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            UniqueName = parameters.UniqueName;
            EntityTag taggie = new EntityTag();
            taggie.Owner = this;
            _body.Tag = taggie;
            // A zero inverse inertia tensor keeps the box from rotating on contact.
            _body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -42;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.MirrorHz = !dir;
            _sprite.AnimationSet = Globals.AnimationSets[this._className];
            _sprite.setAnimationSequence("FlyWithHead", false, 0, 0, -1, true);
            _ecc = new EnemyCharacterController(_body, _sprite);
            MM25DGame.Instance.Components.Add(this);

            // Holds the body on the plane through its spawn point with normal Z, which keeps its
            // depth fixed.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }
            setInvertMovement(parameters.inverted);
            // The MegaSnakey check runs when a collision pair is created, not when contact
            // happens.
            this._body.CollisionInformation.Events.PairCreated += new PairCreatedEventHandler<EntityCollidable>(Events_PairCreated);
        }
        /// <summary>
        /// Only entity-backed collidables are examined. A MegaSnakey tag on the other entity
        /// removes this Potton.
        /// </summary>
        void Events_PairCreated(EntityCollidable sender, BroadPhaseEntry other, NarrowPhasePair pair)
        {
            if (other is EntityCollidable)
            {
                EntityCollidable col = other as EntityCollidable;
                if (col.Entity.Tag is EntityTag)
                {
                    EntityTag tag = col.Entity.Tag as EntityTag;
                    if (tag.Type == EntityTag.EntityType.MegaSnakey)
                    {
                        this.Remove();
                    }
                }
            }
        }
        /// <summary>
        /// Tests X and Y in the side view, and Z and Y in the depth view.
        /// </summary>
        public override void Activate(object sender)
        {
            //If the distance to player is less than given, activate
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
        /// Removes the enemy permanently once the closest player is beyond distanceDeActivate.
        /// </summary>
        public override void Deactivate(object sender)
        {
            //If the distance to player is larger than max dist, remove
            if (DistanceToClosestPlayer() > this.distanceDeActivate)
            {
                Remove();
            }
        }

        public override void Update(GameTime gameTime)
        {
            //Perform (de)Activate, if needed
            if (!_activated) { Activate(null); }
            // Activation and removal are both checked in the same frame.
            if (_activated) { Deactivate(null); }
            // While MoveUp reports true, the rest of Update is skipped, including base.Update and
            // the death check. Activation and removal still run first.
            if (this.MoveUp())
            {
                return;
            }
            base.Update(gameTime);
            if (_life <= 0)
            {
                this.Kill();
            }

            if (!_activated)
            {
                return;
            }
            MakeDamage();
            // Reverses at a wall, using HitWall(false) in the side view and HitBackWall in the
            // depth view.
            if (CurrentIgnoredAxisISZ())
            {
                if (_ecc.HitWall(false))
                {
                    dir = !dir;
                }
            }
            else
            {
                if (_ecc.HitBackWall())
                {
                    dir = !dir;
                }
            }
            // velo.X is ±35 × speedPlayer. The side view puts it on X and mirrors by dir; the
            // depth view puts it on Z and mirrors by !dir. Y velocity is carried over.
            Vector2 velo = new Vector2(SPEED * Globals.speedPlayer, 0) * (dir ? 1 : -1);
            if (CurrentIgnoredAxisISZ())
            {
                _body.LinearVelocity = new Vector3(velo.X, _body.LinearVelocity.Y, 0);
                _sprite.MirrorHz = dir;
            }
            else
            {
                _body.LinearVelocity = new Vector3(0, _body.LinearVelocity.Y, velo.X);
                _sprite.MirrorHz = !dir;
            }
            // Drop trigger: the closest player is within 5 units along the movement axis, at any
            // height.
            if ((CurrentIgnoredAxisISZ() && this.XdistanceToClosestPlayer() < 5) || 
                (!CurrentIgnoredAxisISZ() && this.ZdistanceToClosestPlayer() < 5))
            {
                // Queues FlyWithNoHead to follow DropHead and lowers contact damage to
                // DAMAGESHELL. hasHead stops later frames from restarting the animation.
                if (hasHead)
                {
                    hasHead = false;
                    _sprite.setAnimationSequence("DropHead", false, 0, 0, -1, true);
                    _sprite.setNextAnimationSequence("FlyWithNoHead");
                    damageVal = DAMAGESHELL;
                }
            }
            // Zeroing the velocity on every DropHead frame overrides the movement set above, so
            // Potton hovers in place during the drop.
            if (_sprite.GetAnimSequence().Equals("DropHead"))
            {
                _body.LinearVelocity = Vector3.Zero; //Do not fly up
            }
            // The head appears 5 units below the body centre once FlyWithNoHead begins. It
            // receives CurrentIgnoredAxisISZ so it can choose its own axis, and thrownHead limits
            // the spawn to one head.
            if (_sprite.GetAnimSequence().Equals("FlyWithNoHead") && !thrownHead)
            {
                PottonHead head = new PottonHead();
                head.Init(_sprite.Body.Position + new Vector3(0, -5, 0), UniqueName + "head", this.CurrentIgnoredAxisISZ());
                this.thrownHead = true;
            }
        }

        public override void Kill()
        {
            base.Kill();
            // Drops a random power-up at the body's position.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }

        public override void Remove()
        {
            if (Shead != null)
            {
                Shead.Remove();
            }
            base.Remove();
        }

    }

    /// <summary>
    /// Falling projectile spawned by Potton. It has no activation checks and acts on every update
    /// from the moment it is registered.
    /// </summary>
    public class PottonHead : Robot
    {
        Box _body;
        EnemyCharacterController _ecc;
        public PottonHead()
            : base()
        {
            _className = "PottonHead";
            _life = 1;
            damageVal = 4;
        }
        /// <summary>
        /// Intentionally empty: spawn parameters are ignored, and the head is set up only through
        /// the three-argument Init.
        /// </summary>
        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
        }
        /// <summary>
        /// Uses the Potton animation set's Head sequence and the same Z plane joint as its parent.
        /// ZAxisBounded is the spawner's CurrentIgnoredAxisISZ, so false switches the head to the
        /// depth orientation just like Potton.
        /// </summary>
        public void Init(Vector3 position, string uniquename, bool ZAxisBounded)
        {
            this.XdistanceActivate = float.MaxValue;
            this.YdistanceActivate = float.MaxValue;
            _body = new Box(position, 10f, 10f, 10f);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _body.BecomeDynamic(10f);
            _body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            UniqueName = uniquename;
            EntityTag taggie = new EntityTag();
            taggie.Owner = this;
            _body.Tag = taggie;
            _body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -42;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets["Potton"];
            _sprite.setAnimationSequence("Head", false, 0, 0, -1, true);
            _ecc = new EnemyCharacterController(_body, _sprite);
            MM25DGame.Instance.Components.Add(this);

            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (!ZAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }
            // Pull of 5 on Y that Update subtracts every frame.
            this.AdditionalGravity = new Vector3(0, 5, 0);
            this._body.CollisionInformation.Events.PairCreated += new PairCreatedEventHandler<EntityCollidable>(Events_PairCreated);
        }
        /// <summary>
        /// Same MegaSnakey removal as Potton, with an added null check on the other collidable's
        /// entity.
        /// </summary>
        void Events_PairCreated(EntityCollidable sender, BroadPhaseEntry other, NarrowPhasePair pair)
        {
            if (other is EntityCollidable)
            {
                EntityCollidable col = other as EntityCollidable;
                if (col.Entity != null)
                {
                    if (col.Entity.Tag is EntityTag)
                    {
                        EntityTag tag = col.Entity.Tag as EntityTag;
                        if (tag.Type == EntityTag.EntityType.MegaSnakey)
                        {
                            this.Remove();
                        }
                    }
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Two downward terms are applied each frame: AdditionalGravity × speedPlayer², and
            // engine gravity × frame seconds × speedPlayer³. With speedPlayer 1 at 60 fps and
            // gravity (0, −g, 0), Y velocity drops by 5 + g/60 per frame.
            _body.LinearVelocity -= AdditionalGravity * Globals.speedPlayer* Globals.speedPlayer;
            _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * 
                ((float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer) * Globals.speedPlayer;
            base.Update(gameTime);
            if (_life <= 0)
            {
                this.Kill();
            }
            // For a pair with a Player-group side, the other side's entity tag is matched against
            // each player's body tag. Every matching player takes 4 damage as POTTON, and this
            // repeats on each frame the pair remains.
            foreach (var pair in _body.CollisionInformation.Pairs)
            {
                //If it collides with a player, hurt him.
                if(pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) ||
                    pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                {
                    BEPUphysics.Collidables.Collidable col = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ?
                        pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB) as BEPUphysics.Collidables.Collidable;
                    EntityCollidable collNotMe = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as BEPUphysics.Collidables.Collidable as EntityCollidable;
                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {
                        if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(collNotMe.Entity.Tag))
                        {
                            MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID.POTTON, 4);
                        }
                    }
                }
                // Any pair with a StageBlock side kills the head.
                if(pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock) ||
                    pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock))
                {
                    Kill();
                }
            }
            // Landing on the ground also kills the head, so it never comes to rest.
            if (_ecc.OnGround())
            {
                Kill();
            }
        }
    }
}
