/*
 * BallonbooBallon is the balloon half of a Ballonboo. While its parent lives, Update pins it 10
 * units above the parent's body. A contact from the Weapons group records which side it came from
 * in rightDir. When its life runs out, Kill removes the parent and, unless the balloon is already
 * floating, spawns a BallonbooDeflated given that side. After ParentDestroyed, the balloon instead
 * rises at SPEED and is removed once it leaves the screen.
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
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.CollisionTests;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables.MobileCollidables;

namespace MM25D
{
    public class BallonbooBallon : Robot
    {
        private float SPEED = 36;
        private Box _body;
        /// <summary>
        /// Side of the last weapon contact, passed to BallonbooDeflated in Kill.
        /// </summary>
        private bool rightDir;

        private Ballonboo parent;
        /// <summary>
        /// Set by ParentDestroyed. It stops the following and switches the balloon to rising.
        /// </summary>
        private bool floating;

        public SpriteObject Body
        {
            get
            {
                return _sprite;
            }
        }

        public BallonbooBallon()
        {
            _className = "BallonbooBallon";
            _life = 1;
            damageID = damageID.BALLONBOO;
            damageVal = 3;
        }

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
            // Created at the origin. Update moves it above the parent each frame.
            _body = new Box(Vector3.Zero, 10, 10, 10);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            _body.IsAffectedByGravity = false;

            MM25DGame.Instance.PhysicsSystem.Add(_body);

            UniqueName = parameters.UniqueName;
            EntityTag et = new EntityTag();
            et.Owner = this;
            _body.Tag = et;
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();


            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -32f;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets["Ballonboo"];

            _sprite.setAnimationSequence("Ballon", false);

            MM25DGame.Instance.Components.Add(this);

            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);
            setInvertMovement(parameters.inverted);
            Sprite.MirrorHz = parameters.inverted;
            Sprite.Size = 20;
            // Every new contact runs Events_ContactCreated, which reacts only to the Weapons
            // group.
            _body.CollisionInformation.Events.ContactCreated += new ContactCreatedEventHandler<EntityCollidable>(Events_ContactCreated);

        }

        void Events_ContactCreated(EntityCollidable sender, Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair, BEPUphysics.CollisionTests.ContactData contact)
        {
            if(other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Weapons)
            {
                // Along X, a hit at or to the right of the center sets rightDir to true. Along Z
                // the sense is reversed: a hit at or beyond the center's Z sets it to false.
                if (CurrentIgnoredAxisISZ())
                {
                    if(contact.Position.X >= Body.Body.Position.X)
                    {
                        rightDir = true;
                    }
                    else
                    {
                        rightDir = false;
                    }
                }
                else
                {
                    if (contact.Position.Z >= Body.Body.Position.Z)
                    {
                        rightDir = false;
                    }
                    else
                    {
                        rightDir = true;
                    }
                }
            }
        }

        public override void Deactivate(Object sender)
        {
            // Out of range, the balloon is removed without Kill, so no deflated balloon spawns and
            // the parent stays.
            if (DistanceToClosestPlayer() > distanceDeActivate)
                Remove();
        }

        public void SetParent(Ballonboo parent)
        {
            this.parent = parent;
        }

        public void DestroyParent()
        {
            parent.Remove();
        }

        public void ParentDestroyed()
        {
            floating = true;
            Sprite.setAnimationSequence("BallonFloat", false);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (MoveUp())
                return;

            // Following is a direct position set each frame rather than a velocity, so the balloon
            // stays exactly 10 units above the parent.
            if (parent != null && !floating)
                Body.Body.Position = parent.Body.Body.Position + new Vector3(0, 10, 0);

            // Applied on every frame that gets past MoveUp, replacing the -32 set in Init.
            _sprite.CenterOffsetY = -10;
            
            if (!_activated)
            {
                Activate(null);
            }
            if (_activated)
            {
                Deactivate(null);
            }

            if (floating)
            {
                // A floating balloon is removed as soon as it leaves the screen.
                if (!Sprite.OnScreen())
                {
                    Remove();
                    return;
                }
            }

            if (_life <= 0)
            {
                Kill();
                return;
            }
            MakeDamage();

            // Rising speed is SPEED scaled by Globals.speedPlayer, for example 36 units per second
            // at speedPlayer 1.
            if (floating)
                _body.LinearVelocity = Vector3.Up * SPEED * Globals.speedPlayer;
        }

        public override void Kill()
        {
            base.Kill();
            // The parent is removed even when the balloon pops first. The deflated balloon spawns
            // only if the balloon was still attached, and it takes the balloon's position,
            // mirroring and movement inversion.
            DestroyParent();
            if (!floating)
            {
                BallonbooDeflated deflated = new BallonbooDeflated();
                MM25DContentLibBase.SpawnableParameters_Default t = new MM25DContentLibBase.SpawnableParameters_Default();
                t.ClassName = "BallonbooDeflated";
                t.inverted = InvertMovement();
                t.mirrored = Sprite.MirrorHz;
                t.Position = Body.Body.Position;
                t.UniqueName = "BallonbooDeflated" + UniqueName;
                deflated.Init(t, rightDir);
                AudioPlayer.PlaySfx("ballonboo_burst");
            }
        }

        public override void Remove()
        {
            base.Remove();
        }
    }
}
