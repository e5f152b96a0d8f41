/*
 * Wraps one model mesh and a BEPUphysics box as a drawable game component, which registers itself
 * with the game and, when given a stage, with that stage's mesh list. Update hides the object
 * whenever its bounding sphere leaves the camera frustum and advances one texture animation per
 * mesh part. Draw feeds those animation offsets into each part's effect, together with the camera
 * matrices, ambient light and an optional random shake. DoDeactivate and DoActivate work as a
 * pair: the first pulls the body out of the physics space and hides the mesh, and the second
 * restores only what was active before. Other methods swap textures by part tag, turn the box into
 * a fluid volume, reset the body to its starting pose, and link named wire and door meshes on the
 * Wily3 stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.UpdateableSystems;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.MathExtensions;
using static MM25D.CollisionDefinitions;
using MM25DContentLibBase;

namespace MM25D
{
    public class MeshObject : DrawableGameComponent, IActivatable
    {
        /// <summary>
        /// Makes a repeated DoDeactivate a no-op; without it, a second call would find the body
        /// already removed and record it as physically inactive, so DoActivate would never bring it
        /// back.
        /// </summary>
        private bool deactivated;
        private Vector3 offset;
        /// <summary>
        /// Brings back only what the last DoDeactivate recorded as active. The Contains check stops
        /// the body from being added to the physics space twice.
        /// </summary>
        public void DoActivate(object sender)
        {
            if (wasVisiblyActive)
            {
                this.visible = true;
            }
            if (wasPhysicallyActive)
            {
                if (!MM25DGame.Instance.PhysicsSystem.Entities.Contains(this.Body))
                {
                    MM25DGame.Instance.PhysicsSystem.Add(this.Body);
                }
            }
            this.deactivated = false;
        }

        public void DoDeactivate(object sender)
        {
            if (deactivated) return;

            // Visibility is recorded only while the component is Enabled; otherwise
            // wasVisiblyActive keeps its earlier value, which starts as true.
            if (this.Enabled)
            {
                if(ShouldBeVisible)
                {
                    this.visible = false;
                    wasVisiblyActive = true;
                }
                else
                {
                    wasVisiblyActive = false;
                }
            }
            // Physical activity is judged by whether the body is currently in the physics space's
            // entity list, not by a stored flag.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(this.Body))
            {
                wasPhysicallyActive = true;
                MM25DGame.Instance.PhysicsSystem.Remove(this.Body); 
            }
            else
            {
                wasPhysicallyActive = false;
            }
            this.deactivated = true;
        }

        /// <summary>
        /// Both flags start true, so a DoActivate with no earlier DoDeactivate shows the mesh and
        /// adds the body if it is missing.
        /// </summary>
        private bool wasPhysicallyActive = true;
        private bool wasVisiblyActive = true;

        #region Fields
        private ModelMesh _mesh;
        private Vector3 _scale = Vector3.One;
        private FluidVolume _fluid;
        private bool _isFluid;
        private bool _alwaysDraw;

        /// <summary>
        /// Holds the two triangles that ConvertToFluid builds over the top face of the box, which
        /// become the fluid's surface.
        /// </summary>
        private List<Vector3[]> _fluidTris = new List<Vector3[]>();
        private Vector3 _fluidLastPos = Vector3.Zero;

        /// <summary>
        /// Body position captured in the constructor; RePosition moves the body back here.
        /// </summary>
        private Vector3 _orpos;

        /// <summary>
        /// Holds exactly one entry per mesh part, at the same index as MeshParts, because Draw
        /// reads _blockAnimations[i] for part i.
        /// </summary>
        private List<MeshObjectAnimation> _blockAnimations = new List<MeshObjectAnimation>();

        /// <summary>
        /// Backs ShouldBeVisible. It is separate from the private visible flag set by DoDeactivate
        /// and from the component's Visible set by camera culling, and Draw requires all of them.
        /// </summary>
        private bool _visible = true;

        private bool _alwaysIlluminated;


        /// <summary>
        /// Filled by SetWahweeWiresAndDoor and read by OnWahweeDestroy.
        /// </summary>
        private List<MeshObject> _wahweeWires;
        private MeshObject _wahweeDoor;
        #endregion

        #region Properties
        public int DrawPriority { get { return _drawpriority; }
            set { _drawpriority = value; } }
        

        public bool ShouldBeVisible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        private int _drawpriority;

        private Box _body;
        private List<Entity> _extraEntities;

        public List<Entity> ExtraEntities
        {
            get { return _extraEntities; }
        }

        public Box Body
        {
            get { return _body; }
            set { _body = value; }
        }

        public FluidVolume Fluid
        {
            get { return _fluid; }
        }
        public List<MeshObjectAnimation> Animations
        {
            get { return _blockAnimations; }
        }

        public Vector3 OriginalPosition
        {
            get { return _orpos; }
        }

        public Vector3 Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        public ModelMesh Mesh
        {
            get { return _mesh; }
        }

        public bool LightsOn
        {
            get { return _alwaysIlluminated; }
            set { _alwaysIlluminated = value; }
        }

        /// <summary>
        /// Loads Content/Textures/ plus newTexture and binds it as xTexture on every part whose tag
        /// contains oldName. Each part's Tag is cast to string, so parts are expected to carry
        /// string tags.
        /// </summary>
        public void ChangeTexture(string oldName, string newTexture)
        {
            foreach (ModelMeshPart p in _mesh.MeshParts)
            {
                if (((String)p.Tag).Contains(oldName))
                {
                    var effect = p.Effect;
                    var texture = MM25DGame.Instance.Content.Load<Texture2D>("Content/Textures/" + newTexture);
                    effect.Parameters["xTexture"].SetValue(texture);
                }
            }
        }

        public void ChangeBossPortrait(Texture2D texture)
        {
            foreach (ModelMeshPart p in _mesh.MeshParts)
            {
                if (((String)p.Tag).Contains("boss_portrait"))
                {
                    p.Effect.Parameters["xTexture"].SetValue(texture);
                }
            }
        }

        /// <summary>
        /// Matches tags that contain "boss_portrait_" but not "boss_portrait_e", and uses the tag's
        /// last character to choose the file, so a tag ending in 3 loads
        /// StageSelect/boss_portrait_vs_3.
        /// </summary>
        public void ChangePortraitVsTexture()
        {
            foreach (ModelMeshPart p in _mesh.MeshParts)
            {
                if (((String)p.Tag).Contains("boss_portrait_") && !((String)p.Tag).Contains("boss_portrait_e"))
                {
                    p.Effect.Parameters["xTexture"].SetValue(MM25DGame.Instance.Content.Load<Texture2D>("Content/Textures/StageSelect/boss_portrait_vs_" + ((String)p.Tag)[((String) p.Tag).Length - 1]));
                }
            }
        }

        /// <summary>
        /// Same matching as ChangePortraitVsTexture, but it loads the plain portrait; a tag ending
        /// in 3 loads StageSelect/boss_portrait_3.
        /// </summary>
        public void ChangePortraitTexture()
        {
            foreach (ModelMeshPart p in _mesh.MeshParts)
            {
                if (((String)p.Tag).Contains("boss_portrait_") && !((String)p.Tag).Contains("boss_portrait_e"))
                {
                    p.Effect.Parameters["xTexture"].SetValue(MM25DGame.Instance.Content.Load<Texture2D>("Content/Textures/StageSelect/boss_portrait_" + ((String)p.Tag)[((String)p.Tag).Length - 1]));
                }
            }
        }
        public void ChangeAllTextures(Texture2D texture)
        {
            foreach (ModelMeshPart p in _mesh.MeshParts)
            {
                p.Effect.Parameters["xTexture"].SetValue(texture);
            }
        }

        /// <summary>
        /// Makes the body kinematic at the position captured in the constructor. It clears velocity
        /// and momentum, resets both orientation forms to identity and sets both local inertia
        /// tensors to zero matrices.
        /// </summary>
        public void RePosition()
        {
            Body.BecomeKinematic();
            Body.Position = _orpos;
            Body.LinearVelocity = Vector3.Zero;
            Body.LinearMomentum = Vector3.Zero;
            Body.AngularVelocity = Vector3.Zero;
            Body.Orientation = Quaternion.Identity;
            Body.OrientationMatrix = Matrix3X3.Identity;
            Body.LocalInertiaTensor = new Matrix3X3();
            Body.LocalInertiaTensorInverse = new Matrix3X3();
        }

        #endregion

        /// <summary>
        /// The mesh name serves as the key for the special-letter checks in Update and for the
        /// wire, top and door matching in SetWahweeWiresAndDoor.
        /// </summary>
        public string UniqueName
        {
            get { return _mesh.Name; }
        }

        public Vector3 Offset { get { return offset; } set { offset = value; } }
        public bool AlwaysDraw { get { return _alwaysDraw; } set { _alwaysDraw = value; } }
        public List<MeshObject> WahweeWires { get { return _wahweeWires; } set { _wahweeWires = value; } }
        public MeshObject WahweeDoor { get { return _wahweeDoor; } set { _wahweeDoor = value; } }
        /// <summary>
        /// The box's position at construction becomes OriginalPosition. Adding the object to
        /// Components is what makes XNA call Update and Draw every frame.
        /// </summary>
        public MeshObject(ModelMesh mesh, Box box, Stage s)
            : base(MM25DGame.Instance)
        {
            _mesh = mesh;
            _body = box;
            _orpos = _body.Position;
            _extraEntities = new List<Entity>();

            for (int i = 0; i < _mesh.MeshParts.Count; i++)
            {
                // Matching ignores case, and parts with a null Tag never match, so they get an
                // invalid animation instead of throwing.
                TextureData t = Globals.TextureParams.Data.Find(d => _mesh.MeshParts[i].Tag != null && d.Name.ToLower() == _mesh.MeshParts[i].Tag.ToString().ToLower());
                MeshObjectAnimation animation = new MeshObjectAnimation();
                if (t != null)
                {
                    var texture = _mesh.MeshParts[i].Effect.Parameters["xTexture"].GetValueTexture2D();
                    // The frame count passed in is the texture's width divided by its height in
                    // integer division, so a 512 by 128 strip gives 4.
                    animation.Init(t.Name, t.FrameCount, texture.Width / texture.Height, t.TimePerFrame);
                }
                else
                {
                    // An invalid entry is still added so that animation indices stay aligned with
                    // part indices.
                    animation.Invalid = true;
                }
                _blockAnimations.Add(animation);
            }
            
            if(s != null)
                s.StageS.Meshes.Add(this);
            MM25DGame.Instance.Components.Add(this);
        }

        /// <summary>
        /// Runs only once per object. The box keeps colliding but stops being solved, and a fluid
        /// volume the size of the box is added to the physics space.
        /// </summary>
        public void ConvertToFluid()
        {
            if (_isFluid) return;
            _isFluid = true;

            // Resetting orientation lines the half extents up with the world axes, so the corner
            // offsets below describe the real top face.
            _body.OrientationMatrix = Matrix3X3.Identity;//kinda jank, but it simplifys things

            // The surface sits on top of the box: for a box at (0,2,0) with half extents 1, 0.5
            // and 3, the corners are (±1, 2.5, ±3).
            Vector3 orig = _body.Position; orig.Y += _body.HalfHeight;

            Vector3 d1 = new Vector3(-_body.HalfWidth, 0, -_body.HalfLength), d2 = new Vector3(_body.HalfWidth, 0, -_body.HalfLength);
            Vector3 d3 = new Vector3(-_body.HalfWidth, 0, _body.HalfLength), d4 = new Vector3(_body.HalfWidth, 0, _body.HalfLength);

            _fluidTris.Add(new Vector3[] { orig + d1, orig + d2, orig + d3 });
            _fluidTris.Add(new Vector3[] { orig + d3, orig + d2, orig + d4 });

            // NoSolver lets the box still report contacts but no longer push other bodies, so they
            // can sink into the fluid.
            _body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoSolver;

            // The depth passed is the full box height, so the volume reaches from the top face
            // down to the bottom of the box.
            _fluid = new FluidVolume( Vector3.Up, MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity.Y, _fluidTris, _body.Height, 0.9f, 0.8f, 0.7f);
                
            _fluid.CollisionRules.Group = CollisionGroups.LavaFluid;

            _fluid.FlowDirection = Vector3.Up;
            // Density is scaled again after construction, and zero flow force and flow speed leave
            // the fluid still.
            _fluid.Density *= 0.9f;
            _fluid.FlowForce = 0;
            _fluid.MaxFlowSpeed = 0;

            MM25DGame.Instance.PhysicsSystem.Add(_fluid);
        }

        /// <summary>
        /// Takes the fluid, the linked top mesh, the body and each extra entity out of the physics
        /// space only where they are present, then leaves the game's components.
        /// </summary>
        public virtual void Remove()
        {
            if (_isFluid && _fluid != null && _fluid.Space != null)
                MM25DGame.Instance.PhysicsSystem.Remove(_fluid);
            if (WahweeTop != null)
            {
                WahweeTop.Remove();
            }
            if (MM25DGame.Instance.PhysicsSystem != null)
            {
                if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_body))
                {
                    MM25DGame.Instance.PhysicsSystem.Remove(_body);
                }
            }
            foreach (Entity ent in ExtraEntities)
            {
                if (MM25DGame.Instance.PhysicsSystem != null)
                {
                    if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(ent))
                    {
                        MM25DGame.Instance.PhysicsSystem.Remove(ent);
                    }
                }
            }
            Game.Components.Remove(this);
        }

        /// <summary>
        /// Keeps the body's current scale and position and replaces only the rotation. Degrees map
        /// X to pitch, Y to yaw and Z to roll, so (0,90,0) turns the body a quarter turn about the
        /// up axis.
        /// </summary>
        public void SetRotation(Vector3 degrees)
        {
            Vector3 pos;
            Vector3 scale;
            Quaternion quat;
            Body.WorldTransform.Decompose(out scale, out quat, out pos);

            quat = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(degrees.Y), MathHelper.ToRadians(degrees.X), MathHelper.ToRadians(degrees.Z));

            Body.WorldTransform = Matrix.CreateScale(scale)
                * Matrix.CreateFromQuaternion(quat)
                * Matrix.CreateTranslation(pos);
        }

        /// <summary>
        /// The parameter Scale hides the property of the same name. This changes the scale inside
        /// the body's world transform, not the _scale that Draw applies on top of it.
        /// </summary>
        public void SetScale(Vector3 Scale)
        {
            Vector3 pos;
            Vector3 scale;
            Quaternion quat;
            Body.WorldTransform.Decompose(out scale, out quat, out pos);

            Body.WorldTransform = Matrix.CreateScale(Scale)
                * Matrix.CreateFromQuaternion(quat)
                * Matrix.CreateTranslation(pos);
        }

        /// <summary>
        /// Moves the mesh's bounding sphere to the body's position and scales its radius by Scale.X
        /// alone; a radius of 2 with Scale.X of 3 tests a sphere of radius 6. Any overlap with the
        /// frustum counts as on camera.
        /// </summary>
        public bool OnCamera()
        {
            BoundingSphere sphere = _mesh.BoundingSphere;
            sphere.Center = _body.Position;
            sphere.Radius *= Scale.X;
            if (MM25DGame.Instance.Camera.BoundingFrustum.Contains(sphere) == ContainmentType.Disjoint)
                return false;
            return true;
        }

        public override void Update(GameTime gameTime)
        {
            // Recomputed every frame, so objects that return to view are shown again.
            if (!OnCamera())
                Visible = false;
            else
                Visible = true;

            for (int i = 0; i < _blockAnimations.Count; i++)
            {
                _blockAnimations[i].Update(gameTime);
            }

            // Four fixed mesh names are each tied to one save secret, indexes 0 to 3. Their
            // animations are stopped and pinned to frame 1 when the secret is set, and to frame 0
            // when it is not.
            if (UniqueName.Equals("special_letter_0000001"))
            {
                foreach (MeshObjectAnimation animation in Animations)
                {
                    animation.Stop();
                    if (Configuration.Data.Save.Secrets[0])
                    {
                        animation.CurrentFrame = 1;
                    }
                    else
                        animation.CurrentFrame = 0;
                }
            }
            if (UniqueName.Equals("special_letter_0000002"))
            {
                foreach (MeshObjectAnimation animation in Animations)
                {
                    animation.Stop();
                    if (Configuration.Data.Save.Secrets[1])
                    {
                        animation.CurrentFrame = 1;
                    }
                    else
                        animation.CurrentFrame = 0;
                }
            }
            if (UniqueName.Equals("special_letter_0000003"))
            {
                foreach (MeshObjectAnimation animation in Animations)
                {
                    animation.Stop();
                    if (Configuration.Data.Save.Secrets[2])
                    {
                        animation.CurrentFrame = 1;
                    }
                    else
                        animation.CurrentFrame = 0;
                }
            }
            if (UniqueName.Equals("special_letter_0000004"))
            {
                foreach (MeshObjectAnimation animation in Animations)
                {
                    animation.Stop();
                    if (Configuration.Data.Save.Secrets[3])
                    {
                        animation.CurrentFrame = 1;
                    }
                    else
                        animation.CurrentFrame = 0;
                }
            }
        }

        /// <summary>
        /// Undoes the frame-1 pin on the door that SetWahweeWiresAndDoor applied, resets the wires
        /// and removes the top mesh. Fields left null by that method are skipped.
        /// </summary>
        public void OnWahweeDestroy()
        {
            if (_wahweeWires != null)
            {
                foreach (MeshObject w in _wahweeWires)
                {
                    foreach (MeshObjectAnimation animation in w.Animations)
                    {
                        animation.Stop();
                        animation.CurrentFrame = 0;
                    }
                }
            }
            if (WahweeTop != null)
            {
                WahweeTop.Remove();
            } 
            if (_wahweeDoor != null)
            {
                foreach (MeshObjectAnimation animation in _wahweeDoor.Animations)
                {
                    animation.Stop();
                    animation.CurrentFrame = 0;
                }
            }
        }

        public void SetWahweeWiresAndDoor()
        {
            // Does nothing outside stages whose name contains Wily3.
            if (StageScreen.Instance == null || !StageScreen.Instance.GetStageName().Contains("Wily3"))
                return;
            string type = "a";
            string doorName = "doorlight_a_01";
            // The checks run in sequence, so when a name holds several markers the last one wins,
            // and a name with none keeps type a.
            if (UniqueName.Contains("_a_"))
            {
                type = "a";
                doorName = "doorlight_a_01";
            }
            if (UniqueName.Contains("_b_"))
            {
                type = "b";
                doorName = "doorlight_a_02";
            }
            if (UniqueName.Contains("_c_"))
            {
                type = "c";
                doorName = "doorlight_b_01";
            }
            if (UniqueName.Contains("_d_"))
            {
                type = "d";
                doorName = "doorlight_b_02";
            }
            if (UniqueName.Contains("_e_"))
            {
                type = "e";
                doorName = "doorlight_c_01";
            }
            if (UniqueName.Contains("_f_"))
            {
                type = "f";
                doorName = "doorlight_c_02";
            }
            _wahweeWires = new List<MeshObject>();
            // Scans every game component. Wires match by "wire_" plus the type letter, and the top
            // is the last mesh whose name contains this name's last six characters and no
            // "spaceblock".
            foreach (IGameComponent g in MM25DGame.Instance.Components)
            {
                MeshObject m = g as MeshObject;
                if (m != null)
                {
                    if (m.UniqueName.Contains("wire_" + type))
                    {
                        _wahweeWires.Add(m);
                    }
                    // Substring needs UniqueName to be at least six characters long.
                    if (m.UniqueName.Contains(this.UniqueName.Substring(this.UniqueName.Length - 6)) && !m.UniqueName.Contains("spaceblock"))
                    {
                        WahweeTop = m;
                    }
                    if (m.UniqueName.Contains(doorName))
                    {
                        _wahweeDoor = m;
                        foreach (MeshObjectAnimation animation in _wahweeDoor.Animations)
                        {
                            animation.Stop();
                            // The door is held on frame 1 until OnWahweeDestroy sets it back to 0.
                            animation.CurrentFrame = 1;
                        }
                    }
                }
            }
        }

        MeshObject WahweeTop;

        private bool dissapearOneFrame;
        /// <summary>
        /// Hides the object for a single Draw call only, because Draw clears the flag on its early
        /// return.
        /// </summary>
        public void DissapearOneFrame()
        {
            dissapearOneFrame = true;
        }

        public override void Draw(GameTime gameTime)
        {
            // Every early return here also clears the one-frame flag.
            if (!ShouldBeVisible || dissapearOneFrame || !visible )
            {
                dissapearOneFrame = false;
                return;
            }
            // Off-camera objects are skipped and marked not Visible unless AlwaysDraw is set.
            if (!OnCamera() && !AlwaysDraw)
            {
                Visible = false;
                return;
            }
            MM25DGame.Instance.Set3dRenderstates(true);

            // The order is the mesh's own _scale, then the body transform, then Offset, then the
            // shake offset, all in world space.
            Matrix world = Matrix.CreateScale(_scale) * _body.WorldTransform;
            Vector3 xOffset = Vector3.Zero;
            // Each axis gets a whole number from -I to I; with an intensity of 2, Next(0,5)
            // returns 0 to 4 and subtracting 2 gives -2 to 2. Note that a new Random is created
            // for each axis.
            if (Globals.ScreenShake)
                xOffset = new Vector3(new Random().Next(0, Globals.ShakeIntensity * 2 + 1) - Globals.ShakeIntensity, new Random().Next(0, Globals.ShakeIntensity * 2 + 1) - Globals.ShakeIntensity, new Random().Next(0, Globals.ShakeIntensity * 2 + 1) - Globals.ShakeIntensity);
            world *= Matrix.CreateTranslation(Offset);
            world *= Matrix.CreateTranslation(xOffset);
            for (int i = 0; i < _mesh.MeshParts.Count; i++)
            {
                Effect effect = _mesh.MeshParts[i].Effect;
                // The technique is chosen by Globals.shaderUsed, so every effect must contain a
                // technique with that name or index.
                effect.CurrentTechnique = effect.Techniques[Globals.shaderUsed];

                effect.Parameters["AlphaBW"].SetValue(1);
                
                // LightsOn replaces the shared ambient light with full white.
                if (!LightsOn)
                {
                    effect.Parameters["ambientLightColor"].SetValue(LightsManager.ambientLight);
                }
                else
                    effect.Parameters["ambientLightColor"].SetValue(lightson);
                effect.Parameters["specularIntensity"].SetValue(1f);
                effect.Parameters["view"].SetValue(MM25DGame.Instance.Camera.View);
                effect.Parameters["projection"].SetValue(MM25DGame.Instance.Camera.Projection);
                effect.Parameters["world"].SetValue(world);
                // Part i reads the animation at the same index, which the constructor guarantees
                // exists.
                effect.Parameters["xTextureAnimationOffset"].SetValue(_blockAnimations[i].TextureOffset + _blockAnimations[i].additionalTextureOffset);
                Vector3 cameraRotation = MM25DGame.Instance.Camera.Angles;
                // The fixed vector rot is turned by the camera's yaw, pitch and roll, then
                // normalized.
                Matrix rotationMatrix = Matrix.CreateFromYawPitchRoll(cameraRotation.Y, cameraRotation.X, cameraRotation.Z);
                Vector3 sunDirection = Vector3.Transform(rot, rotationMatrix);
                sunDirection.Normalize();
            }
            // All parts are drawn in one call, after every part's effect has been set.
            _mesh.Draw();
            base.Draw(gameTime);
        }
        /// <summary>
        /// Toggled only by DoDeactivate and DoActivate, not by camera culling.
        /// </summary>
        private bool visible = true;
        Vector4 lightson = new Vector4(1, 1, 1, 1);
        Vector3 rot = new Vector3(0, -1, -1);

        /// <summary>
        /// As in XNA, a disposed component leaves the game's components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Game.Components.Remove(this);
            base.Dispose(disposing);
        }
    }
}
