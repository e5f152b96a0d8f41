/*
 * Drives a fixed acid dripper and the drops it releases. AcidSpawner counts down a delay and then
 * plays a dripping animation. On that animation's frame index 3 it creates one Acid and keeps a
 * reference to it, which blocks further drips. Each Acid falls under gravity that its own Update
 * applies by hand. It stops and splashes on touching a stage block or a spike. When it is removed
 * it calls the spawner's DeleteAcid, so the countdown can start a new drip. Both classes pin their
 * body to a fixed Z plane with a joint and register themselves as game components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Audio;

using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.MathExtensions;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using MM25D;
using MM25DContentLibBase;
using BEPUphysics.Constraints.TwoEntity.Joints;


namespace MM25D
{
    public class AcidSpawner : Robot
    {
        /// <summary>
        /// Value the countdown is reset to each time a drop is spawned; the constructor also starts
        /// _elapsedTime from it before Init replaces that with the configured delay.
        /// </summary>
        float SPEEDGENERATION;
        Box _body;
        /// <summary>
        /// Countdown in milliseconds scaled by Globals.speedPlayer; a drip starts once it goes
        /// below zero while no drop is alive.
        /// </summary>
        float _elapsedTime;
        float _delay;
        /// <summary>
        /// The live drop released by this spawner, or null; while it is set no new drip starts, and
        /// Acid.Remove clears it through DeleteAcid.
        /// </summary>
        Acid _instance;

        public SpriteObject Body
        {
            get { return _sprite; }
        }

        /// <summary>
        /// Called by the drop when it is removed, which re-enables the drip cycle.
        /// </summary>
        public void DeleteAcid()
        { 
            _instance = null;
        }

        public AcidSpawner()
        {
            // Update turns the spawner off whenever the closest player is farther than this
            // distance.
            distanceDeActivate = 700;
            _className = "AcidSpawner";
            _life = 3;
            _elapsedTime = SPEEDGENERATION;
            damageID = MM25D.damageID.ACID;
            damageVal = 2;
        }

        /// <summary>
        /// parameters must be a SpawnableParameters_Acid: the as-cast below yields null otherwise,
        /// and reading delay then throws.
        /// </summary>
        public override void Init(SpawnableParametersBase parameters)
        {
            // Only a spawner whose unique name contains AcidSpawner1 stops the animations of six
            // named block meshes and rewinds each one to frame 0.
            if (parameters.UniqueName.Contains("AcidSpawner1"))
            {
                System.Collections.ArrayList meshes = new System.Collections.ArrayList();
                foreach(IGameComponent c in MM25DGame.Instance.Components)
                {
                    MeshObject e = c as MeshObject;
                    if (e != null)
                        if (e.UniqueName.Equals("block_a_0003295") || e.UniqueName.Equals("block_a_0003297")
                            || e.UniqueName.Equals("block_a_0003298") || e.UniqueName.Equals("block_a_0003694")
                            || e.UniqueName.Equals("block_a_0003695") || e.UniqueName.Equals("block_a_0003696"))
                            meshes.Add(e);

                }
                // Matches are gathered in the first loop and changed in this second one, so the
                // component collection is only read while it is being enumerated.
                foreach (MeshObject e in meshes)
                {
                    foreach (MeshObjectAnimation l in e.Animations)
                    {
                        l.Stop();
                        l.CurrentFrame = 0;
                    }
                }
            }
            SpawnableParameters_Acid param = parameters as SpawnableParameters_Acid;
            _delay = param.delay;
            // The first drip waits the full configured delay; for example, a delay of 2000 with
            // speedPlayer 1 and 16 ms frames takes about 125 updates.
            _elapsedTime = _delay;

            // These maximum thresholds make Activate's distance tests pass for any finite
            // distance.
            XdistanceActivate = float.MaxValue;
            YdistanceActivate = float.MaxValue;
            // The 8x8x8 box is given no mass, so BEPU creates it as kinematic and it stays where
            // it is placed.
            _body = new Box(parameters.Position, 8, 8, 8);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            // NoBroadPhase as the personal rule keeps this box out of broad-phase pair creation.
            _body.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase;

            MM25DGame.Instance.PhysicsSystem.Add(_body);
            UniqueName = parameters.UniqueName;
            // The tag lets collision code reach this object from the physics entity.
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;

            // A zero inverse inertia tensor keeps contacts from rotating the body.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -54;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets["Acid"];
            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);

            MM25DGame.Instance.Components.Add(this);
            // The joint holds the body on the plane with normal (0,0,1) through its spawn point,
            // which fixes its Z coordinate.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            // XAxisBounded switches the robot to the DEPTH orientation; drops spawned later copy
            // this choice into their own parameters.
            if (parameters.XAxisBounded == true)
            {
                SetAxis(Orientation.DEPTH);
            }
            // Inverted movement shows the sprite unmirrored; otherwise it is mirrored
            // horizontally.
            this.setInvertMovement(parameters.inverted);
            if (this.InvertMovement() == true)
            {
                _sprite.MirrorHz = false;
            }
            else
            {
                _sprite.MirrorHz = true;
            }
        }

        /// <summary>
        /// Measures X distance when Z is the ignored axis and Z distance otherwise; with both
        /// thresholds at float.MaxValue, the result is true for any finite distance.
        /// </summary>
        public override void Activate(object sender)
        {
            if (this.CurrentIgnoredAxisISZ())
                _activated = (this.XdistanceToClosestPlayer() < XdistanceActivate && this.YdistanceToClosestPlayer() < YdistanceActivate);
            else
                _activated = (this.ZdistanceToClosestPlayer() < XdistanceActivate && this.YdistanceToClosestPlayer() < YdistanceActivate);
        }

        /// <summary>
        /// Activation here depends only on the full distance to the closest player compared with
        /// distanceDeActivate (700), so the spawner wakes again once a player comes back within
        /// range.
        /// </summary>
        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                _activated = false;
            }
            else
            {
                _activated = true;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Deactivate, not Activate, decides each frame whether the rest of Update runs.
            Deactivate(null);
            if (!_activated)
            {
                return;
            }
            base.Update(gameTime);
            if (_life <= 0)
            {
                Kill();
            }

            // This frame's milliseconds, scaled by speedPlayer, are taken off the countdown.
            _elapsedTime -= gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            // The drip animation starts only when the countdown has run out and no earlier drop is
            // alive.
            if (_elapsedTime < 0.0f && _instance ==null)
            {
                Sprite.setAnimationSequence("Acid_Dripping", false, 0, 0, -1, true);
            }
            if (Sprite.GetAnimSequence().Equals("Acid_Dripping"))
            {
                // Frame index 3 of the dripping animation releases the drop; switching to
                // Acid_Idle right after means this pass produces only one drop.
                if (Sprite.currentFrame == 3)
                {
                    _elapsedTime = SPEEDGENERATION;
                    SpawnableParameters_Default param = new SpawnableParameters_Default();
                    param.ClassName = "Acid";
                    // The drop starts 10 units along Y from the spawner's body.
                    param.Position = Sprite.Body.Position + new Vector3(0, 10, 0);
                    param.UniqueName = "acid";
                    // The drop inherits the spawner's axis and inversion, so it moves and mirrors
                    // in the same plane.
                    param.XAxisBounded = (this.CurrentIgnoredAxisISZ() == true ? false : true);
                    param.inverted = (this.InvertMovement() == true ? true : false);
                    Acid instance = new Acid(this);
                    instance.Init(param);
                    _instance = instance;
                    Sprite.setAnimationSequence("Acid_Idle", false, 0, 0, -1, true);
                }
            }

            // Pairs with no Player-group entry are skipped; for the rest, the other collidable's
            // tag is matched against each player's robot body, and that player takes 2 damage.
            foreach (CollidablePairHandler pair in _body.CollisionInformation.Pairs)
            {
                if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) &&
                    !pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                    continue;
                Collidable other = ((pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable);
                EntityCollidable otherC = other as EntityCollidable;
                {
                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {
                        if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(otherC.Entity.Tag))
                        {
                            MM25DGame.Instance.Players[i].Robot.TakeDamage(MM25D.damageID.SCWORMSPAWNER, 2);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// After the base kill, a random power-up drop is rolled at the body's position.
        /// </summary>
        public override void  Kill()
        {
            base.Kill();
            PowerUp.BasicRandomDrop(new Vector3(_body.Position.X, _body.Position.Y, _body.Position.Z), _sprite.RotateZ);
        }

    }
    public class Acid : Robot
    {
        Box _body;
        /// <summary>
        /// Character controller built over the drop's body and sprite at the end of Init.
        /// </summary>
        EnemyCharacterController _ecc;
        AcidSpawner spawner;
        public SpriteObject Body
        {
            get { return _sprite; }
        }

        public Acid(AcidSpawner spawner)
        {
            _className = "Acid";
            // Subtracted from the velocity on every frame in Update, and zeroed once the drop
            // lands.
            AdditionalGravity = new Vector3(0, 6, 0);
            _life = 3;
            this.spawner = spawner;
            damageID = MM25D.damageID.ACID;
            damageVal = 10;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            XdistanceActivate = float.MaxValue;
            YdistanceActivate = float.MaxValue;
            // A 3x3x3 box made dynamic with mass 40 but with engine gravity off; Update applies
            // the fall instead.
            _body = new Box(parameters.Position, 3, 3, 3);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            _body.BecomeDynamic(40f);
            _body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            UniqueName = parameters.UniqueName;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;

            // A zero inverse inertia tensor keeps contacts from spinning the drop.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -5;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            // Acid_Drop is the falling state; Update moves from it to Acid_Drop_Splash on landing.
            _sprite.setAnimationSequence("Acid_Drop", false, 0, 0, -1, true);

            MM25DGame.Instance.Components.Add(this);
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded == true)
            {
                SetAxis(Orientation.DEPTH);
            }
            this.setInvertMovement(parameters.inverted);
            if (this.InvertMovement() == true)
            {
                _sprite.MirrorHz = false;
            }
            else
            {
                _sprite.MirrorHz = true;
            }
            // The controller is created only after the sprite's mirroring has been set from the
            // inversion flag.
            _ecc = new EnemyCharacterController(_body, _sprite);

            // Facing is recomputed against the closest player and replaces the inversion-based
            // value. With Z ignored, a drop at X 100 and a player at X 60 give a positive
            // difference and MirrorHz false. On the Z axis the same test uses Z, and the result is
            // then flipped.
            if (this.CurrentIgnoredAxisISZ())
                _sprite.MirrorHz = ((_sprite.Body.Position.X - this.ClosestPlayer().Robot.Sprite.Body.Position.X) > 0)? false:true ;
            else
                _sprite.MirrorHz = ((_sprite.Body.Position.Z - this.ClosestPlayer().Robot.Sprite.Body.Position.Z) > 0) ? false : true;

            if (!this.CurrentIgnoredAxisISZ())
            {
                _sprite.MirrorHz = !_sprite.MirrorHz;
            }
        }

        /// <summary>
        /// Same distance test as the spawner's; Update re-runs it only while the drop is inactive.
        /// </summary>
        public override void Activate(object sender)
        {
            
            if (CurrentIgnoredAxisISZ())
            {
                _activated = (this.XdistanceToClosestPlayer() < XdistanceActivate && this.YdistanceToClosestPlayer() < YdistanceActivate);

            }
            else
            {
                _activated = (this.ZdistanceToClosestPlayer() < XdistanceActivate && this.YdistanceToClosestPlayer() < YdistanceActivate);

            }
        }

        /// <summary>
        /// Stays true once set, so the landing branch repeats on every later frame.
        /// </summary>
        bool reachfloor = false;
        public override void Update(GameTime gameTime)
        {
             // An inactive drop still runs the rest of Update; only the Activate check is retried.
             if (!_activated)
            {
                Activate(null);
            }

            // With speedPlayer 1 and AdditionalGravity (0,6,0), the Y velocity drops by 6 each
            // frame; with speedPlayer 2 it drops by 24, because the factor is squared.
            _body.LinearVelocity -= AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer; //result of asynchronism between AI and entities
            
            // The engine gravity term is scaled by the frame's seconds and by speedPlayer three
            // times; for example, speedPlayer 1 and a 0.016 s frame add 0.016 times Gravity.
            _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * (float)(gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer) * Globals.speedPlayer; //result of asynchronism between AI and entities
            foreach (CollidablePairHandler pair in _body.CollisionInformation.Pairs)
            {
                // Touching a stage block lands the drop and snaps its Y to the block's
                // bounding-box top plus half the drop's height, so it rests on the surface.
                if (pair.BroadPhaseOverlap.EntryA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                    pair.BroadPhaseOverlap.EntryB.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    
                    reachfloor = true;
                    Body.Body.Position = new Vector3(Body.Body.Position.X, (pair.BroadPhaseOverlap.EntryA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB).BoundingBox.Max.Y + _body.HalfHeight, Body.Body.Position.Z);
                }

                Collidable other = ((pair.BroadPhaseOverlap.EntryA == Sprite.Body.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable);
                EntityCollidable otherC = other as EntityCollidable;
                // A spike also counts as landing, but the drop is not snapped to it.
                if (otherC.Entity != null && otherC.Entity.Tag != null && otherC.Entity.Tag is EntityTag && (otherC.Entity.Tag as EntityTag).Type == EntityTag.EntityType.Spike)
                {
                    reachfloor = true;
                }

            }
            // Landing clears the extra gravity and the velocity and makes the body kinematic, so
            // forces no longer move it.
            if(reachfloor)
            {
                AdditionalGravity = Vector3.Zero;
                Body.Body.LinearVelocity = Vector3.Zero;
                Body.Body.BecomeKinematic();
                _body.LinearVelocity = Vector3.Zero;
                // The splash animation and sound start only from Acid_Drop, so they happen once;
                // the sound plays only if the sprite is on screen.
                if (Sprite.GetAnimSequence().Equals("Acid_Drop"))
                {
                    Sprite.setAnimationSequence("Acid_Drop_Splash", false, 0, 0, -1, false);
                    if (Sprite.OnScreen())
                    {
                        AudioPlayer.PlaySfx("acid_drip");
                    }
                }
            }
            if (Sprite.GetAnimSequence().Equals("Acid_Drop_Splash"))
            {
                _body.LinearVelocity = Vector3.Zero;
            }
            // Damage is applied on every frame, both while falling and while splashing.
            MakeDamage();
            // An empty sequence name triggers removal, which also frees the spawner.
            if (Sprite.GetAnimSequence().Equals(""))
            {
                this.Remove();
            }
            base.Update(gameTime);
           
        }
        public override void Remove()
        {
            // The spawner is cleared before the base removal, so it can start its next drip.
            spawner.DeleteAcid();
            base.Remove();
        }

    }
}
