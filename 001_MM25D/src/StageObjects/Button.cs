/*
 * A pressable switch built from a two-mesh model. Init splits the model into a body and a trigger,
 * each a kinematic physics box added to the physics system, and works out the press direction and
 * the pressed position. Each Update scans the trigger's contacts for player robots, pushable
 * blocks or entities with a non-EntityTag tag pushing along the press direction. It then moves a
 * press amount in steps on a fixed tick. Fully pressed plays a sound and activates the targets
 * named in Parameters.Triggers, and starting a release deactivates them. Targets are looked up
 * lazily by name among components implementing IActivatable.
 */
using System;
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using MM25DContentLibBase;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.CollisionTests;
using BEPUphysics.Collidables;
using BEPUphysics;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities;
using BEPUphysics.MathExtensions;

namespace MM25D.StageObjects
{
    public class Button : GameComponent, IActivatable
    {
        /// <summary>
        /// Axis-aligned unit direction the trigger travels when pressed. It is recomputed in Init
        /// from TriggerRotation.
        /// </summary>
        Vector3 _pressDir = Vector3.Down;

        public MM25DContentLibBase.ButtonParameters Parameters;

        MeshObject _blockTrigger;
        public MeshObject BlockTrigger { get { return _blockTrigger; } }

        MeshObject _blockBody;
        public MeshObject BlockBody { get { return _blockBody; } }

        public string UniqueName { get { return Parameters.Name; } }

        /// <summary>
        /// The amount moves by 0.25 per tick, so going from released to fully pressed takes four
        /// ticks. The factor is 1 while pressing, -1 while releasing and 0 before the first press.
        /// </summary>
        const float _pressStep = 0.25f;
        float _pressAmount = 0;
        float _pressFactor = 0;
        /// <summary>
        /// Set when a press begins and cleared by DoTriggers, so the sound and activation happen
        /// once per press.
        /// </summary>
        bool _pressChanged;

        /// <summary>
        /// Release request. It is recomputed from StayPressed at the end of every Update.
        /// </summary>
        bool _desireRelease;

        Vector3 _posReleased;
        Vector3 _posPressed;

        float _elapsed;
        /// <summary>
        /// Milliseconds that must pass before a release is allowed. It is reset to 100 on each new
        /// press, so a touched button holds for at least that long.
        /// </summary>
        float buffer = 100;

        Stage _s;
        /// <summary>
        /// Bomb mode, used when the button belongs to a BombRow.
        /// </summary>
        private bool Bombrow;

        public Button(Stage s,bool bombrow = false)
            : base(MM25DGame.Instance)
        {
            _s = s;
            Bombrow = bombrow;
        }

        public void Init()
        {
            int triggerindex = 0;
            int bodyindex = 1;
            var mInfo = _s.GetSingleModel(Parameters.ModelName);
            // The mesh named "buttonTrigger" is the trigger if it comes first; otherwise mesh 1 is
            // taken as the trigger. The model needs at least two meshes.
            if (mInfo.Model.Meshes[0].Name.Equals("buttonTrigger"))
            {
                triggerindex = 0;
                bodyindex = 1;
            }
            else
            {
                triggerindex = 1;
                bodyindex = 0;
            }

            // Rotation and placement are multiplied into the shared model's bones only for the
            // bone copy below. Both are restored at the end of Init, so the model is left as it
            // was found.
            var oldMatrixMeshTransform = mInfo.Model.Meshes[triggerindex].ParentBone.Transform;
            mInfo.Model.Meshes[triggerindex].ParentBone.Transform *=
                Matrix.CreateFromYawPitchRoll(Parameters.TriggerRotation.Y, Parameters.TriggerRotation.X, Parameters.TriggerRotation.Z);

            Matrix oldModelTransform = mInfo.Model.Root.Transform;
            mInfo.Model.Root.Transform *= Matrix.CreateFromYawPitchRoll(Parameters.Rotation.Y, 
                Parameters.Rotation.X, Parameters.Rotation.Z);
            mInfo.Model.Root.Transform *= Matrix.CreateTranslation(Parameters.Position);

            Matrix[] transforms = new Matrix[mInfo.Model.Bones.Count];
            mInfo.Model.CopyAbsoluteBoneTransformsTo(transforms);

            var buttonMesh = mInfo.Model.Meshes[triggerindex];
            var blockMesh = mInfo.Model.Meshes[bodyindex];

            // The body must be set up first, because SetupTriggerMesh reads _blockBody's height to
            // place the trigger.
            SetupBodyMesh(blockMesh, transforms);
            SetupTriggerMesh(buttonMesh, transforms);

            _posReleased = _blockTrigger.Body.Position;
            // Down is rotated by the trigger rotation and each component is rounded to -1, 0 or 1.
            // With zero rotation the result is (0, -1, 0).
            _pressDir = Vector3.Transform(Vector3.Down, Matrix.CreateFromYawPitchRoll(
                Parameters.TriggerRotation.Y, Parameters.TriggerRotation.X, Parameters.TriggerRotation.Z));
            _pressDir.X = (float)Math.Round(_pressDir.X);
            _pressDir.Y = (float)Math.Round(_pressDir.Y);
            _pressDir.Z = (float)Math.Round(_pressDir.Z);

            // The pressed position is 5 units along the press direction. Update lerps only halfway
            // there, so a full press moves 2.5 units.
            _posPressed = _blockTrigger.Body.Position + new Vector3(5, 5, 5) * _pressDir;
            _desireRelease = !Parameters.StayPressed;

            mInfo.Model.Root.Transform = oldModelTransform;
            mInfo.Model.Meshes[triggerindex].ParentBone.Transform = oldMatrixMeshTransform;
        }

        void SetupTriggerMesh(ModelMesh mesh, Matrix[] absTransforms)
        {

            // mesh.Tag must hold a BoundingBox. The box dimensions passed on are its full extent,
            // Max - Min.
            BoundingBox meshBoundingBox = (BoundingBox)mesh.Tag;
            Vector3 halfSize = meshBoundingBox.Max - meshBoundingBox.Min;

        

            MeshObject meshObject = new MeshObject(
                mesh,
                new Box(Parameters.Position,
                    halfSize.X, halfSize.Y, halfSize.Z),
                _s);

            // The model's up axis, rotated by TriggerRotation, is the direction in which the
            // trigger is lifted out of the body.
            var offsetTranslation = Vector3.UnitY;

            // Here Y is passed as yaw and X as pitch, the same order used in Init.
            var rotationMatrix = Matrix.CreateFromYawPitchRoll(
                Parameters.TriggerRotation.Y,
                Parameters.TriggerRotation.X,
                Parameters.TriggerRotation.Z);
            offsetTranslation = Vector3.Transform(offsetTranslation, rotationMatrix);

            meshObject.Body.OrientationMatrix = new Matrix3X3(rotationMatrix.M11, rotationMatrix.M12, rotationMatrix.M13,
                rotationMatrix.M21, rotationMatrix.M22, rotationMatrix.M23,
                rotationMatrix.M31, rotationMatrix.M32, rotationMatrix.M33);

            // A normal button sits half the body's height above the body centre; in bomb mode it
            // sits a full height above.
            if(!Bombrow)
                meshObject.Body.Position += offsetTranslation * _blockBody.Body.HalfHeight;
            else
            {
                meshObject.Body.Position += offsetTranslation * _blockBody.Body.Height;
            }

            meshObject.Body.BecomeKinematic();

            meshObject.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Buttons;
            // A zero inverse inertia tensor gives the trigger no rotational response to contacts.
            meshObject.Body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);

            // The tag lets contact code recognise this entity as a button and reach its
            // MeshObject.
            EntityTag t = new EntityTag();
            t.Owner = meshObject;
            t.Type = EntityTag.EntityType.Button;

            meshObject.Body.Tag = t;

            MM25DGame.Instance.PhysicsSystem.Add(meshObject.Body);
            _blockTrigger = meshObject;
        }

        void SetupBodyMesh(ModelMesh mesh, Matrix[] absTransforms)
        {

            // The body box starts at Parameters.Position and is registered in the Buttons group,
            // like the trigger.
            BoundingBox meshBoundingBox = (BoundingBox)mesh.Tag;
            Vector3 halfSize = meshBoundingBox.Max - meshBoundingBox.Min;
            var pos = Parameters.Position;

            MeshObject meshObject = new MeshObject(
                mesh,
                new Box(Parameters.Position,
                    halfSize.X, halfSize.Y, halfSize.Z),
                _s);
            meshObject.Body.BecomeKinematic();
            meshObject.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Buttons;

            EntityTag t = new EntityTag();
            t.Owner = meshObject;
            t.Type = EntityTag.EntityType.Button;

            meshObject.Body.Tag = t;
            MM25DGame.Instance.PhysicsSystem.Add(meshObject.Body);
            _blockBody = meshObject;
        }

        /// <summary>
        /// Compares TargetName and UniqueName in lower case and takes the first match. With no
        /// match, Target stays null and the lookup is retried on the next DoTriggers.
        /// </summary>
        void FindTarget(Trigger t)
        {
            foreach (GameComponent c in MM25DGame.Instance.Components)
            {
                if (c is IActivatable)
                {
                    IActivatable dor = (IActivatable)c;
                    if (t.TargetName.ToLower() == dor.UniqueName.ToLower())
                    {
                        t.Target = c;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Detaches both meshes and this component and resets the press state, so a press in
        /// progress is not resumed.
        /// </summary>
        public void Remove()
        {
            BlockBody.DoDeactivate(this);
            BlockTrigger.DoDeactivate(this);

            MM25DGame.Instance.Components.Remove(_blockBody);
            MM25DGame.Instance.Components.Remove(_blockTrigger);

            if(Bombrow)
            {
                // In bomb mode, both meshes get their bomb textures back.
                _blockTrigger.ChangeTexture("bomb_trigger", "SingleModels/bomb_trigger");
                _blockBody.ChangeTexture("bomb_c", "SingleModels/bomb_c");
                // Targets are cleared in both modes, so they are looked up again if this button is
                // used again.
                foreach (var t in Parameters.Triggers)
                {
                    t.Target = null;
                }
            }else
            {
                foreach (var t in Parameters.Triggers)
                {
                    t.Target = null;
                }
            }
             
        
         

            MM25DGame.Instance.Components.Remove(this);
            _pressChanged = false;
            _pressAmount = 0;
        }

        #region IActivatable Members

        /// <summary>
        /// Starts a press that the tick logic completes. It has no effect if a press is already
        /// under way.
        /// </summary>
        public void DoActivate(object sender)
        {
            if (_pressFactor != 1)
            {
                _pressChanged = true;
                _pressFactor = 1;
            }
        }

        /// <summary>
        /// True for any partial press, not only a full one.
        /// </summary>
        public bool IsPressed()
        {
            return _pressAmount > 0;
        }

        /// <summary>
        /// The request lasts only until the end of the next Update, which resets _desireRelease
        /// from StayPressed.
        /// </summary>
        public void DoDeactivate(object sender)
        {
            _desireRelease = true;
        }
        #endregion

        private void DoTriggers(bool pressed)
        {
            foreach (var t in Parameters.Triggers)
            {
                // Lazy lookup, since targets may be added to the component list after this button.
                if (t.Target == null)
                    FindTarget(t);

                if (t.Target != null)
                {
                    IActivatable a = (IActivatable)t.Target;
                    if (a != null)
                    {
                        if (pressed)
                            a.DoActivate(this);
                        else
                            a.DoDeactivate(this);
                    }
                }
            }
            // Clearing this stops the tick logic from repeating the sound and activation for the
            // same press.
            _pressChanged = false;
        }

        public override void Update(GameTime gameTime)
        {
            // The buffer counts down in whole milliseconds of frame time and may go below zero.
            if(buffer > 0)
            {
                buffer -= gameTime.ElapsedGameTime.Milliseconds;
            }
            // While either mesh is dynamic, contacts and press timing are not processed at all.
            if (BlockBody.Body.IsDynamic || _blockTrigger.Body.IsDynamic)
            {
                return;
            }


            // Stays true unless some contact pushes along the press direction this frame; that
            // result gates the release.
            bool noCollisionPairs = true;


          

            foreach (CollidablePairHandler pair in this._blockTrigger.Body.CollisionInformation.Pairs)
            {
                Collidable other = ((pair.BroadPhaseOverlap.EntryA == this._blockTrigger.Body.CollisionInformation)
                    ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable;

                EntityCollidable entityCollidable = (other as Collidable) as EntityCollidable;


                // Accepts entities with no tag, a non-EntityTag tag, a player robot tag or a
                // pushable block tag. Entities with a null tag are not processed further below.
                if (entityCollidable != null && (entityCollidable.Entity.Tag == null || entityCollidable.Entity.Tag.GetType() != typeof(EntityTag) ||
                    ((EntityTag)entityCollidable.Entity.Tag).Type == EntityTag.EntityType.PlayerRobot ||
                    ((EntityTag)entityCollidable.Entity.Tag).Type == EntityTag.EntityType.PushableBlock))
                {
                    // A tagged pair with no contacts is skipped unless the other entity is a
                    // pushable block.
                    if (entityCollidable.Entity.Tag != null && pair.Contacts.Count == 0 && !(entityCollidable.Entity.Tag is EntityTag && ((EntityTag)entityCollidable.Entity.Tag).Type == EntityTag.EntityType.PushableBlock))
                    {
                        continue;
                    }
                    if (entityCollidable.Entity.Tag != null)
                    {

                        for (int i = 0; i < pair.Contacts.Count; i++)
                        {
                            // The normal is flipped, if needed, to point from the entity's centre
                            // toward the contact point, so its sign reflects which side of the
                            // entity touches the trigger.
                            Vector3 relativeVector = Vector3.Subtract(pair.Contacts[i].Contact.Position, entityCollidable.Entity.Position);
                            float dotProduct = Vector3.Dot(relativeVector, pair.Contacts[i].Contact.Normal);
                            Vector3 normal = pair.Contacts[i].Contact.Normal;
                            if (dotProduct < 0)
                            {
                                Vector3.Negate(ref normal, out normal);
                                dotProduct = -dotProduct;
                            }

                            Vector3 normalnew = normal;
                            // Components under 0.1 in size are zeroed and the rest snapped to -1
                            // or 1, which turns slanted normals into axis directions.
                            if (Math.Abs(normalnew.X) < 0.1)
                                normalnew.X = 0;

                            if (Math.Abs(normalnew.Y) < 0.1)
                                normalnew.Y = 0;

                            if (Math.Abs(normalnew.Z) < 0.1)
                                normalnew.Z = 0;

                            if (normalnew.X < 0)
                                normalnew.X = -1;
                            else if (normalnew.X > 0)
                                normalnew.X = 1;

                            // A non-zero X takes its sign from the side of the contact relative to
                            // the entity centre.
                            if (relativeVector.X > 0 && normalnew.X != 0)
                                normalnew.X = 1;
                            else if (relativeVector.X < 0 && normalnew.X != 0)
                                normalnew.X = -1;

                            if (normalnew.Y < 0)
                                normalnew.Y = -1;
                            else if (normalnew.Y > 0)
                                normalnew.Y = 1;

                            if (normalnew.Z < 0)
                                normalnew.Z = -1;
                            else if (normalnew.Z > 0)
                                normalnew.Z = 1;


                            // For a pushable block resting on top of a down-pressing button, the
                            // normal's Y of -1 becomes 1, which matches the test below.
                            if (entityCollidable.Entity.Tag is EntityTag && ((EntityTag)entityCollidable.Entity.Tag).Type == EntityTag.EntityType.PushableBlock)
                            {
                                normalnew.Y *= -1;
                            }
                            // When the owner is ProtoMan and its body is supported, any vertical
                            // contact counts as from above. With pressDir (0, -1, 0), -1 then
                            // equals pressDir.Y.
                            if (entityCollidable.Entity.Tag is EntityTag && (entityCollidable.Entity.Tag as EntityTag).Owner is ProtoMan)
                            {
                                if (entityCollidable.Entity.Tag != null && ((entityCollidable.Entity.Tag as EntityTag).Owner as ProtoMan).NewBody.IsSupported 
                                    && normalnew.Y != 0)
                                    normalnew.Y = 1;
                            }

                            // X is compared as is, while Y and Z are compared negated against the
                            // press direction.
                            if ((normalnew.X != 0 && normalnew.X == _pressDir.X)
                                || (normalnew.Y != 0 && -normalnew.Y == _pressDir.Y)
                                || (normalnew.Z != 0 && -normalnew.Z == _pressDir.Z))
                            {
                                _elapsed = 0;

                                if (_pressFactor != 1)
                                {
                                    
                                    // Bomb mode fires its targets on first contact instead of
                                    // waiting for a full press.
                                    if(Bombrow)
                                    {
                                        DoTriggers(true);
                                    }
                                    _pressChanged = true;
                                    _pressFactor = 1;
                                    buffer = 100;
                                }
                                noCollisionPairs = false;
                            }


                        }
                    }
                }
            }

            // This timer is in seconds, unlike the millisecond buffer above.
            _elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (_elapsed > Globals.GameTick)
            {
                // From 0 with a factor of 1, the amount goes 0.25, 0.5, 0.75, 1 over four ticks;
                // the clamp holds it within 0 and 1.
                _pressAmount += _pressStep * _pressFactor;
                _pressAmount = MathHelper.Clamp(_pressAmount, 0, 1);
                _elapsed -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                // A release starts only if it is wanted, nothing pressed on the trigger this frame
                // and the buffer has expired.
                if (_desireRelease && noCollisionPairs && buffer <= 0)
                {
                    _pressFactor = -1;

                    // Deactivation is sent only on ticks where the amount is still 1, that is, as
                    // the release begins.
                    if (_pressAmount == 1)
                    {
                        DoTriggers(false);
                    }
                }

                // The sound and activation fire once the amount reaches 1 after a new press.
                if (_pressChanged && _pressAmount == 1)
                {
                    AudioPlayer.PlaySfx(Parameters.Sfx);
                    DoTriggers(true);
                }
            }

            // In bomb mode, BombRow positions the trigger itself.
            if(!Bombrow)
            _blockTrigger.Body.Position = Vector3.Lerp(_posReleased, _posPressed, _pressAmount / 2);
            // With StayPressed set, this reset cancels any DoDeactivate request after one Update.
            _desireRelease = !Parameters.StayPressed;
        }
    }
}
