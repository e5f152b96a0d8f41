/*
 * Builds a door out of one physics block per mesh of a stage model, then turns activation and
 * deactivation calls into a signed State on a DoorController, which slides those blocks. Init must
 * run first: it builds the blocks, creates the controller, which records the block positions, and
 * then calls Reset. DoActivate and DoDeactivate use State as a count of active triggers. The
 * static openBondDoor flag is shared by every door, and Update combines it with four save-file
 * secrets to open a door named SpecialDoor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.UpdateableSystems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MM25DContentLibBase;

namespace MM25D.StageObjects
{
    public class Door : GameComponent, IActivatable
    {
        /// <summary>
        /// Must be assigned before Init, which reads Name, ModelName, Position, Rotation and
        /// StartCompressed from it.
        /// </summary>
        public DoorParameters Parameters;

        /// <summary>
        /// Static, so every Door shares one value; activating a door named SpecialDoor sets it, and
        /// Reset and Update read it.
        /// </summary>
        public static bool openBondDoor = false;

        private DoorController _controller;

        public List<MeshObject> Blocks
        {
            get { return _blocks; }
            set { _blocks = value; }
        }

        public string UniqueName
        {
            get { return Parameters.Name; }
        }

        Vector3 _compressDir = Vector3.Zero;
        List<MeshObject> _blocks = new List<MeshObject>();
        Stage _s;
        public bool _wahwee = false;
        public MeshObject _wahweelight1;
        public MeshObject _wahweelight2;

        public Door(Stage s)
            : base(MM25DGame.Instance)
        {
            _s = s;
        }

        public Door(List<Microsoft.Xna.Framework.Graphics.ModelMesh> meshes, Stage s)
            : base(MM25DGame.Instance)
        {
            _s = s;
        }

        /// <summary>
        /// When set, Update returns before the SpecialDoor check and before base.Update.
        /// </summary>
        bool dynamic = false;
        public void SetDynamic()
        {
            dynamic = true;
        }

        public void Init()
        {


            // For names containing "Wahwee", two light meshes are looked up among all game
            // components; DoorController watches their animations and can open the door by itself.
            if (Parameters.Name.Contains("Wahwee"))
            {
                _wahwee = true;

                string lightname1 = "doorlight_a_01";
                string lightname2 = "doorlight_a_02";



                // The name picks the light set: a name containing "2" uses the b lights and one
                // containing "3" the c lights. The "3" test runs second, so a name containing
                // both, such as "Wahwee23", ends with the c lights.
                if (this.UniqueName.Contains("2"))
                {
                    lightname1 = "doorlight_b_01";
                    lightname2 = "doorlight_b_02";
                }

                if (this.UniqueName.Contains("3"))
                {
                    lightname1 = "doorlight_c_01";
                    lightname2 = "doorlight_c_02";
                }


                // Matching is by substring and a later match overwrites an earlier one, so the
                // last component whose name contains the light name wins; a light that is not
                // found stays null.
                foreach (var child in MM25DGame.Instance.Components)
                {
                    MeshObject m = child as MeshObject;
                    if (m != null)
                    {


                        if (m.UniqueName.Contains(lightname1))
                        {
                            _wahweelight1 = m;
                        }

                        if (m.UniqueName.Contains(lightname2))
                        {
                            _wahweelight2 = m;
                        }

                    }
                }

            }


            Stage.ModelInfo info = _s.GetSingleModel(Parameters.ModelName);
            Matrix original = info.Model.Root.Transform;

            // The door's rotation and then its translation are multiplied into the model root, so
            // CopyAbsoluteBoneTransformsTo yields each mesh's world transform as placed in the
            // stage.
            info.Model.Root.Transform *=
    Matrix.CreateFromYawPitchRoll(Parameters.Rotation.Y, Parameters.Rotation.X, Parameters.Rotation.Z);

            info.Model.Root.Transform *= Matrix.CreateTranslation(Parameters.Position);

            var transforms = new Matrix[info.Model.Bones.Count];
            info.Model.CopyAbsoluteBoneTransformsTo(transforms);

            for (int i = 0; i < info.Model.Meshes.Count; i++)
            {
                Microsoft.Xna.Framework.Graphics.ModelMesh mesh = info.Model.Meshes[i];

                // Each mesh's Tag is expected to hold its BoundingBox, and the cast throws if it
                // holds anything else; the box extents give the size of the collision Box.
                BoundingBox bb = (BoundingBox)mesh.Tag;

                Vector3 size = bb.Max - bb.Min;
                MeshObject meshObject = new MeshObject(mesh, new Box(Parameters.Position, size.X, size.Y, size.Z), this._s);
                meshObject.Body.WorldTransform = transforms[info.Model.Meshes[i].ParentBone.Index];
                // Kinematic blocks are moved by the controller setting Position and are not pushed
                // by collisions.
                meshObject.Body.BecomeKinematic();
                meshObject.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Door;

                EntityTag tag = new EntityTag();
                tag.Owner = meshObject;
                tag.Type = EntityTag.EntityType.Door;
                // extra points back to this Door, so collision code that finds a block can reach
                // the door that owns it.
                tag.extra = this;

                meshObject.Body.Tag = tag;
                MM25DGame.Instance.PhysicsSystem.Add(meshObject.Body);
                _blocks.Add(meshObject);
            }

            // Restores the root transform changed above; without this, a later Init on the same
            // model instance would stack this door's rotation and translation onto it.
            info.Model.Root.Transform = original;

            // The controller reads the block positions in its constructor, so it must be created
            // after the loop has filled _blocks, and Reset needs it to exist.
            _controller = new DoorController(this);

            Reset();

        }


        public void Remove()
        {
            if (_blocks != null)
            {
                foreach (var block in _blocks)
                {
                    block.Remove();
                }
            }

            MM25DGame.Instance.Components.Remove(this);
        }

        private void SetupMesh()
        {
        }

        public void Reset()
        {
            // Once openBondDoor is set, resetting a SpecialDoor sets State 0, which stops its
            // blocks where they are.
            if (Parameters.Name.Equals("SpecialDoor") && openBondDoor)
            {
                _controller.State = 0;

            }

           

              // SetCompressed only sets State to 1; the blocks then move toward their compressed
              // positions over the following ticks instead of jumping there.
              if (Parameters.StartCompressed)
                SetCompressed();
        }

        public void SetCompressed()
        {
            _controller.State = 1;
         
        }

        public void DoActivate(object sender)
        {
            if (Parameters.Name.Equals("SpecialDoor"))
            {
                openBondDoor = true;
                return;
            }

            // Start-compressed doors count down: State 1 goes to 0, which is replaced by -1 with
            // the open sound, so the blocks slide back to their start positions.
            if (Parameters.StartCompressed)
            {
                _controller.State -= 1;
                if (_controller.State == 0)
                {
                    AudioPlayer.PlaySfx("door_open");
                    _controller.State = -1;
                }
            }
            else
            {
                // Other doors count up. From -1 or 0 the first activation sets 1 and plays the
                // sound, and each further activation adds 1, so two overlapping triggers give
                // State 2, which also doubles the progress step per tick.
                if (_controller.State == -1 || _controller.State == 0)
                {
                    _controller.State = 1;
                    AudioPlayer.PlaySfx("door_open");
                }
                else
                {
                    _controller.State += 1;

                }
            }
        }

      

        public void DoDeactivate(object sender)
        {

            // With KeepOpenClosed, deactivation pins State to the direction activation chose (-1
            // for start-compressed doors, 1 for the others) and returns, so the door stays as
            // activated.
            if (Parameters.StartCompressed && this.Parameters.KeepOpenClosed)
            {
                _controller.State = -1;
                return;

            }
            else if (!Parameters.StartCompressed && this.Parameters.KeepOpenClosed)
            {
                _controller.State = 1;
                return;
            }




            if (Parameters.StartCompressed)
            {
                _controller.State -= 1;
                if (_controller.State == 0)
                {
                    AudioPlayer.PlaySfx("door_open");
                    _controller.State = -1;
                }

            }
            else
            {
                // Otherwise deactivation undoes one activation. For a plain door, activate,
                // activate, deactivate leaves State 1 and the door keeps moving; a second
                // deactivate reaches 0, which becomes -1, and the blocks return to start.
                _controller.State -= 1;
                if (_controller.State == 0)
                {
                    AudioPlayer.PlaySfx("door_open");
                    _controller.State = -1;
                }
                
            }
        }

        float _elapsed = 0;

        public override void Update(GameTime gameTime)
        {
            if (dynamic)
                return;

            // SpecialDoor opens only after it has been activated and all four save secrets, 0
            // through 3, are true; the State check keeps the sound from replaying every frame.
            if (openBondDoor && Parameters.Name.Equals("SpecialDoor") && Configuration.Data.Save.Secrets[0] && Configuration.Data.Save.Secrets[1] && Configuration.Data.Save.Secrets[2] && Configuration.Data.Save.Secrets[3])
            {
                _elapsed += gameTime.ElapsedGameTime.Milliseconds;

                if (_elapsed >= 0 && _controller.State != 1)
                {
                    _controller.State = 1;
                    AudioPlayer.PlaySfx("door_open");
                }
            }

            base.Update(gameTime);
        }
    }
}
