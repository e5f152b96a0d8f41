/*
 * Two-button switch. Init builds two kinematic buttons from one model at two poses, finds the
 * light meshes by name and hooks a contact handler to each button. A weapon contact other than a
 * tornado blow starts that button's timer and lights its half of the lights. Update counts the
 * timers down and darkens a half when its timer runs out. When both timers are running in the same
 * Update, all lights light up, both buttons move 3 units along their press direction, the sound
 * plays and every trigger target is activated. The activated flag then latches, so this happens
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables.Events;
using BEPUphysics.CollisionTests;

namespace MM25D.StageObjects
{
    public class DoubleButton : GameComponent, IActivatable
    {
        private MeshObject _button1;
        private MeshObject _button2;

        public MM25DContentLibBase.DoubleButtonParameters Parameters;

        /// <summary>
        /// Light meshes in Parameters.Light order: the first half belongs to button 1 and the rest
        /// to button 2, so with 5 lights button 1 drives indices 0-1 and button 2 drives 2-4.
        /// </summary>
        MeshObject[] lights;
        const float _pressStep = 0.25f;

        /// <summary>
        /// Remaining milliseconds of each button's press window; 0 or below means the button is
        /// idle.
        /// </summary>
        float _elapsedB1;
        float _elapsedB2;

        /// <summary>
        /// Latches once both windows overlap. After that, Update stops counting the timers down and
        /// skips the press step.
        /// </summary>
        bool activated;
        
        private Stage _s;

        #region Properties
        public MeshObject Button1
        {
            get { return _button1; }
        }

        public MeshObject Button2
        {
            get { return _button2; }
        }
        #endregion

        #region IActivatable Members
        public string UniqueName
        {
            get { return Parameters.Name; }
        }
        #endregion

        #region Constructor
        public DoubleButton(Stage s)
            : base(MM25DGame.Instance)
        {
            _s = s;
        }
        #endregion
        /// <summary>
        /// Each button's own down direction, along which it is moved when the pair fires.
        /// </summary>
        Vector3 _pressDir;
        Vector3 _pressDir2;
        public void Init()
        {
            lights = new MeshObject[Parameters.Light.Count];

            int meshIndex = 0;

            Stage.ModelInfo model = _s.GetSingleModel(Parameters.ModelName);

            // The model is shared, so its root transform is saved, posed for button 1, reset to
            // the saved value before the button 2 pose and restored at the end. Without the reset,
            // the second pose would stack on the first. Rotations here are in degrees.
            Matrix saveModelRoot = model.Model.Root.Transform;

            //apply rotation and translation
            model.Model.Root.Transform *= Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(Parameters.Rotation.Y), MathHelper.ToRadians(Parameters.Rotation.X), MathHelper.ToRadians(Parameters.Rotation.Z));
            model.Model.Root.Transform *= Matrix.CreateTranslation(Parameters.Position);

            Matrix[] boneTransforms = new Matrix[model.Model.Bones.Count];
            model.Model.CopyAbsoluteBoneTransformsTo(boneTransforms);

            ModelMesh bodyMesh = model.Model.Meshes[meshIndex];

            _button1 = SetupBodyMesh(bodyMesh, boneTransforms);

            // Sets the body's whole world transform from the posed parent bone, which replaces the
            // Parameters.Position the Box was built at.
            _button1.Body.WorldTransform = boneTransforms[model.Model.Meshes[meshIndex].ParentBone.Index];

            model.Model.Root.Transform = saveModelRoot;

            model.Model.Root.Transform *= Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(Parameters.Rotation2.Y), MathHelper.ToRadians(Parameters.Rotation2.X), MathHelper.ToRadians(Parameters.Rotation2.Z));
            model.Model.Root.Transform *= Matrix.CreateTranslation(Parameters.Position2);
            boneTransforms = new Matrix[model.Model.Bones.Count];
            model.Model.CopyAbsoluteBoneTransformsTo(boneTransforms);
            ModelMesh bodyMesh2 = model.Model.Meshes[meshIndex];

            _button2 = SetupBodyMesh(bodyMesh2, boneTransforms);

            _button2.Body.WorldTransform = boneTransforms[model.Model.Meshes[meshIndex].ParentBone.Index];

            //some stuff with tags and collision;
            EntityTag bodyTag = new EntityTag();
            // This DoubleButton-type tag replaces the Button-type tag that SetupBodyMesh gave each
            // body.
            bodyTag.Owner = _button1;
            bodyTag.Type = EntityTag.EntityType.DoubleButton;
            _button1.Body.Tag = bodyTag;
            bodyTag.Owner = _button2;
            _button2.Body.Tag = bodyTag;

            // A separate handler per button, so a hit sets only that button's timer and its half
            // of the lights.
            _button1.Body.CollisionInformation.Events.CreatingContact +=
                new CreatingContactEventHandler<EntityCollidable>(Events_CreatingContact);
            _button2.Body.CollisionInformation.Events.CreatingContact +=
                new CreatingContactEventHandler<EntityCollidable>(Events_CreatingContact2);

            model.Model.Root.Transform = saveModelRoot;

            // Lights are matched by mesh name among the MeshObject components, so the light meshes
            // must already be registered. A name matching several meshes keeps the last one.
            foreach (IGameComponent p in MM25DGame.Instance.Components)
            {
                MeshObject mesh = p as MeshObject;
                if (mesh != null)
                {
                    for (int i = 0; i < Parameters.Light.Count; i++)
                    {
                        if (mesh.Mesh.Name.Equals(Parameters.Light[i]))
                        {
                            lights[i] = mesh;
                        }
                    }
                }
            }

            foreach (MeshObject obj in lights)
            {
                // Offset 0 is the value restored when a timer runs out, and 0.5 is the value set
                // on a press.
                obj.Animations[0].additionalTextureOffset = 0f;
            }

            // Vector3.Down rotated by each button's pose: with no rotation it stays (0,-1,0), and
            // a 180-degree roll turns it into (0,1,0).
            _pressDir = Vector3.Transform(
                                            Vector3.Down,
                                            Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(Parameters.Rotation.Y),
                                                                            MathHelper.ToRadians(Parameters.Rotation.X),
                                                                            MathHelper.ToRadians(Parameters.Rotation.Z)));
            _pressDir2 = Vector3.Transform(
                                            Vector3.Down,
                                            Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(Parameters.Rotation2.Y),
                                                                            MathHelper.ToRadians(Parameters.Rotation2.X),
                                                                            MathHelper.ToRadians(Parameters.Rotation2.Z)));


        }

        void Events_CreatingContact(EntityCollidable sender, Collidable other, CollidablePairHandler pair, Contact contact)
        {
            // Only Weapons-group contacts count, and tornado-blow weapons are ignored completely.
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Weapons)
            {
                
                if ((((other as EntityCollidable).Entity.Tag) is EntityTag) && 
                    (((other as EntityCollidable).Entity.Tag as EntityTag).Type == EntityTag.EntityType.TornadoBlow))
                {
                    return;
                }

                // Timer and lights are set only while the button is idle, so more hits do not
                // extend the window. The sound below still plays on every counted contact.
                if (_elapsedB1 <= 0)
                {
                    _elapsedB1 = Parameters.Timer;
                    for (int i = 0; i < lights.Length/2; i++)
                    {
                        lights[i].Animations[0].additionalTextureOffset = 0.5f;
                    }
                }
                AudioPlayer.PlaySfx("damage_enemy");
            }
        }
        void Events_CreatingContact2(EntityCollidable sender, Collidable other, CollidablePairHandler pair, Contact contact)
        {
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Weapons)
            {
                if ((((other as EntityCollidable).Entity.Tag) is EntityTag) &&
                   (((other as EntityCollidable).Entity.Tag as EntityTag).Type == EntityTag.EntityType.TornadoBlow))
                {
                    return;
                }
                
                if (_elapsedB2 <= 0)
                {
                    _elapsedB2 = Parameters.Timer;
                    for (int i = lights.Length/2; i < lights.Length; i++)
                    {
                        lights[i].Animations[0].additionalTextureOffset = 0.5f;
                    }
                }

                AudioPlayer.PlaySfx("damage_enemy");
            }
        }

        private MeshObject SetupBodyMesh(ModelMesh mesh, Matrix[] absTransforms)
        {
            // The mesh Tag must hold a BoundingBox. Max - Min is the full size passed as Box
            // width, height and length.
            BoundingBox bbox = (BoundingBox)mesh.Tag;

            Vector3 halfExtents = bbox.Max - bbox.Min;

            MeshObject button = new MeshObject(mesh, new Box(Parameters.Position, halfExtents.X, halfExtents.Y, halfExtents.Z), _s);

            button.Body.BecomeKinematic();
            // Kinematic body in the DButtons group. The Button-type tag lets collision code reach
            // this MeshObject from its body.
            button.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.DButtons;

            EntityTag bodyTag = new EntityTag();
            bodyTag.Owner = button;
            bodyTag.Type = EntityTag.EntityType.Button;
            button.Body.Tag = bodyTag;

            MM25DGame.Instance.PhysicsSystem.Add(button.Body);


            return button;

        }

        private void FindTarget(MM25DContentLibBase.Trigger t)
        {
            foreach (GameComponent gc in MM25DGame.Instance.Components)
            {
                if (gc is IActivatable)
                {
                    IActivatable act = ((IActivatable)gc);

                    // Names match case-insensitively. The first matching IActivatable component is
                    // cached in t.Target, so later calls skip the search.
                    if (t.TargetName.ToLower() == act.UniqueName.ToLower())
                    {
                        t.Target = gc;
                        return;
                    }
                }
            }
        }

        public void Remove()
        {
            _button1.Remove();
            _button2.Remove();

            if (MM25DGame.Instance.PhysicsSystem != null)
            {
                if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_button1.Body))
                    MM25DGame.Instance.PhysicsSystem.Remove(_button1.Body);
                if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_button2.Body))
                    MM25DGame.Instance.PhysicsSystem.Remove(_button2.Body);
            }

            // Clearing the targets releases the cached components; a later DoTriggers call would
            // search for them again.
            foreach (MM25DContentLibBase.Trigger t in Parameters.Triggers)
            {
                t.Target = null;
            }

            MM25DGame.Instance.Components.Remove(this);
        }
        #region IActivatable Members

        /// <summary>
        /// Empty: the pair can be named as a trigger target, but activating or deactivating it has
        /// no effect.
        /// </summary>
        public void DoActivate(object sender)
        {
        }

        public void DoDeactivate(object sender)
        {
        }
        #endregion
        private void DoTriggers(bool pressed)
        {
            foreach (MM25DContentLibBase.Trigger t in Parameters.Triggers)
            {
                // Targets that are not found stay null and are searched for again on the next
                // call.
                if (t.Target == null)
                {
                    FindTarget(t);
                }

                if (t.Target != null)
                {
                    IActivatable act = (IActivatable)t.Target;

                    if (act != null)
                    {
                        // true calls DoActivate and false calls DoDeactivate, each with this
                        // button pair as sender.
                        if (pressed)
                        {
                            act.DoActivate(this);
                        }
                        else
                        {
                            act.DoDeactivate(this);
                        }
                    }
                }
            }
        }
        public override void Update(GameTime gameTime)
        {
            

            if (!activated)
            {
                if (_elapsedB1 > 0)
                {
                    // Timers count down in unscaled milliseconds, so with Timer 2000 the second
                    // button must be hit within about 2 seconds of the first.
                    _elapsedB1 -= gameTime.ElapsedGameTime.Milliseconds;
                }
                if (_elapsedB2 > 0)
                {
                    _elapsedB2 -= gameTime.ElapsedGameTime.Milliseconds;
                }
                if (_elapsedB1 <= 0)
                {
                    for (int i = 0; i < lights.Length / 2; i++)
                    {
                        if (lights[i].Animations.Count >= 1)
                        {
                            lights[i].Animations[0].additionalTextureOffset = 0f;
                        }
                    }

                }
                if (_elapsedB2 <= 0)
                {
                    for (int i = lights.Length / 2; i < lights.Length; i++)
                    {
                        if (lights[i].Animations.Count >= 1)
                        {
                            lights[i].Animations[0].additionalTextureOffset = 0f;
                        }
                    }

                }
            }

            // Checked after the countdown, so both windows must still be positive in the same
            // frame. Once activated, the timers stop falling, so this branch keeps all lights lit
            // every frame.
            if (_elapsedB1 > 0 && _elapsedB2 > 0)
            {
                for (int i = 0; i < lights.Length; i++)
                {
                    if (lights[i].Animations.Count >= 1)
                    {
                        lights[i].Animations[0].additionalTextureOffset = 0.5f;
                    }
                }
                if (!activated)
                {
                    // Normalizing before scaling makes each push exactly 3 units, whatever the
                    // vector's length.
                    _pressDir.Normalize();
                    _pressDir2.Normalize();
                    _button1.Body.Position = _button1.Body.Position + _pressDir * 3;
                    _button2.Body.Position = _button2.Body.Position + _pressDir2 * 3;
                    AudioPlayer.PlaySfx(Parameters.Sfx);
                    activated = true;
                    DoTriggers(true);
                }
            }
        }
    }
}
