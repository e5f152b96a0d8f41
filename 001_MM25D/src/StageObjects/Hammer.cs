/*
 * Builds a swinging hammer from the stage's hammer model, hurts players it touches, and times its
 * swing in Update. After a one-time delay of Parameters.Scale.X, it waits Scale.Y, swings from 0
 * to 90 and back, and then waits Scale.Y again, repeating. Both collision handlers find the
 * touched player through the entity tag and deal 8 HAMMER damage. Parameters must be set before
 * Init, and Init must run before Update, which rotates the mesh built there.
 */
using System;
using System.Collections.Generic;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.CollisionTests;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.UpdateableSystems;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;

namespace MM25D.StageObjects
{
    public class Hammer : GameComponent
    {

        /// <summary>
        /// goingDown and goingUp hold the swing direction during the DOWN phase, while angle runs
        /// from 0 to 90.
        /// </summary>
        bool goingDown = true;
        private DoorParameters parameters;
        

        private Phases phase = Phases.DELAY;

        public string UniqueName
        {
            get { return Parameters.Name; }
        }

        public DoorParameters Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }
        private MeshObject _hammer;
        private Stage _s;
        private float elapsed = 0;
        float angle = 0;
        bool goingUp = false;

        /// <summary>
        /// DELAY runs once at the start; after each swing the hammer returns to IDLE.
        /// </summary>
        enum Phases
        {
            IDLE,
            DOWN,
            DELAY,

        }

        public Hammer(Stage s)
            : base(MM25DGame.Instance)
        {
            _s = s;
        }

        public Hammer(List<Microsoft.Xna.Framework.Graphics.ModelMesh> meshes, Stage s)
            : base(MM25DGame.Instance)
        {
            _s = s;
        }

        public void Init()
        {
            Stage.ModelInfo info = _s.GetSingleModel("hammer");
            Matrix original = info.Model.Root.Transform;

            info.Model.Root.Transform *=
    Matrix.CreateFromYawPitchRoll(Parameters.Rotation.Y, Parameters.Rotation.X, Parameters.Rotation.Z);

            info.Model.Root.Transform *= Matrix.CreateTranslation(Parameters.Position);

            var transforms = new Matrix[info.Model.Bones.Count];
            info.Model.CopyAbsoluteBoneTransformsTo(transforms);

            for (int i = 0; i < info.Model.Meshes.Count; i++)
            {
                Microsoft.Xna.Framework.Graphics.ModelMesh mesh = info.Model.Meshes[i];

                BoundingBox bb = (BoundingBox)mesh.Tag;

                Vector3 size = bb.Max - bb.Min;
                // The collision box is 1.2 times the mesh's height, so it is taller than the
                // visible hammer.
                MeshObject meshObject = new MeshObject(mesh, new Box(Parameters.Position, size.X, size.Y * 1.2f, size.Z), this._s);

                meshObject.Body.WorldTransform = transforms[info.Model.Meshes[i].ParentBone.Index];
                meshObject.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
                meshObject.Body.CollisionInformation.Events.ContactCreated += new ContactCreatedEventHandler<EntityCollidable>(Events_ContactCreated);
                meshObject.Body.CollisionInformation.Events.DetectingInitialCollision += new DetectingInitialCollisionEventHandler<EntityCollidable>(Events_DetectingInitialCollision);
                EntityTag tag = new EntityTag();
                tag.Owner = meshObject;
                tag.Type = EntityTag.EntityType.Door;

                meshObject.Body.Tag = tag;
                MM25DGame.Instance.PhysicsSystem.Add(meshObject.Body);

                // Only the last mesh built is kept; Remove and the swing act on that one.
                _hammer = meshObject;
            }

            // Restores the root transform changed above, leaving the model instance as it was
            // found.
            info.Model.Root.Transform = original;
        }

        /// <summary>
        /// Runs when contact with another collidable first begins. Only Player-group bodies count,
        /// and the player who was hit is found by matching each robot against the EntityTag owner
        /// of the other entity; a body with no EntityTag does nothing.
        /// </summary>
        void Events_DetectingInitialCollision(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
            {
                EntityCollidable e = other as EntityCollidable;

                EntityTag tag = null;


                if (other != null && e != null && e.Entity != null && e.Entity.Tag != null)
                {
                    tag = e.Entity.Tag as EntityTag;
                }



                foreach (var player in MM25DGame.Instance.Players)
                {

                    if (tag != null && player.Robot.Equals(tag.Owner))
                    {
                        player.Robot.TakeDamage(damageID.HAMMER, 8);

                    }
                }

            }
        }

        /// <summary>
        /// Also deals damage whenever a new contact point is created, so a touching player can be
        /// hit by both handlers.
        /// </summary>
        void Events_ContactCreated(EntityCollidable sender, Collidable other, CollidablePairHandler pair, ContactData contact)
        {
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
            {
                EntityCollidable e = other as EntityCollidable;

                EntityTag tag = null;


                if (other != null && e != null && e.Entity != null && e.Entity.Tag != null)
                {
                    tag = e.Entity.Tag as EntityTag;
                }



                foreach (var player in MM25DGame.Instance.Players)
                {

                    if (tag != null && player.Robot.Equals(tag.Owner))
                    {
                        player.Robot.TakeDamage(damageID.HAMMER, 8);

                    }
                }

            }
        }

        public void Remove()
        {
            _hammer.Remove();
            MM25DGame.Instance.Components.Remove(this);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Time is counted in milliseconds scaled by Globals.speedPlayer, so the Scale values
            // are waits in scaled milliseconds.
            elapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;

            if (phase == Phases.DELAY)
            {
                // Example: with Scale.X 1000, the first swing waits an extra 1000 before the
                // regular IDLE wait.
                if (elapsed >= parameters.Scale.X)
                {
                    phase = Phases.IDLE;
                    elapsed = 0;
                    return;
                }
            }
            else if (phase == Phases.IDLE)
            {
                if (elapsed >= parameters.Scale.Y)
                {
                    phase = Phases.DOWN;
                    elapsed = 0;
                    return;
                }
            }
            else if (phase == Phases.DOWN)
            {
                    // Each step moves angle by CompressSpeed times speedPlayer. With 10 and 1,
                    // nine steps reach 90, where the direction flips and the goingUp block runs in
                    // the same step, so angle is already 80 when that step ends; eight more steps
                    // bring it to 0, and the hammer goes back to IDLE.
                    if (elapsed > 1 / 60f)
                    {
                        elapsed -= 1 / 60f;
                        
                            if (goingDown)
                            {
                                angle += parameters.CompressSpeed * Globals.speedPlayer;
                                if (angle >= 90)
                                {
                                    angle = 90;
                                    goingUp = true;
                                    goingDown = false;
                                    if (_hammer.OnCamera())
                                        AudioPlayer.PlaySfx("hammer1");
                                }
                            }

                            if (goingUp)
                            {
                                angle -= parameters.CompressSpeed * Globals.speedPlayer;

                                if (angle <= 0)
                                {
                                    angle = 0;
                                    goingDown = true;
                                    goingUp = false;
                                    phase = Phases.IDLE;
                                    elapsed = 0;
                                }
                            }
                        
                    }

                    // With no rotation the hammer tips around X. With a Y rotation, Y is converted
                    // to degrees to match angle and passed along with it. A rotation only in X or
                    // Z matches neither test, and SetRotation is not called.
                    if (parameters.Rotation == Vector3.Zero)
                    {
                        _hammer.SetRotation(Vector3.UnitX * angle);
                    }

                    if (parameters.Rotation.Y != 0)
                    {
                        _hammer.SetRotation(new Vector3(angle, MathHelper.ToDegrees(parameters.Rotation.Y), 0));
                    }

            }

        }
    }
}
