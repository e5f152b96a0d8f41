/*
 * Slides a door's blocks between their start positions and positions stacked above them, driven by
 * the physics system at the end of each time step. Progress runs from 0 at the start positions to
 * 1 at the compressed ones, and each step adds CompressSpeed times State, so a positive State
 * compresses, a negative one returns and 0 holds still. Door writes State, while this class reads
 * the door's blocks and parameters and, for Wahwee doors, two light meshes whose animations can
 * force the door open. The rest of the class is the bookkeeping a physics updateable needs.
 */
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.UpdateableSystems;
using Microsoft.Xna.Framework;



namespace MM25D.StageObjects
{
    public class DoorController : IEndOfTimeStepUpdateable
    {
        private Door _door;
        private float _elapsed;
        float _progress;
        int _state;

        public bool IsActive()
        {
            // True only while State is 0, when steps add nothing to progress.
            return _state == 0;
        }

        public int State
        {
            get { return _state; }
            set { _state = value; }
        }
        List<Vector3> _blockStartPositions = new List<Vector3>();
        List<Vector3> _blockCompressedPositions = new List<Vector3>();

        public DoorController(Door door)
        {
            _door = door;

            // Block i's compressed position is raised by its own height times i + 1 along the
            // door's up axis, rotated by the door's rotation. With blocks 16 high, block 0 rises
            // 16 and block 1 rises 32, so the blocks stack above the door.
            int count = 0;
            foreach (var block in _door.Blocks)
            {
                _blockStartPositions.Add(block.Body.Position);
                Box bb = block.Body;

                Vector3 distance = Vector3.Up * bb.Height * (count + 1);
                distance = Vector3.Transform(distance, Matrix.CreateFromYawPitchRoll(_door.Parameters.Rotation.Y, _door.Parameters.Rotation.X, _door.Parameters.Rotation.Z));

                _blockCompressedPositions.Add(_door.Blocks[count].Body.Position + distance);
                count += 1;
            }

            // Registering with the physics system makes Update(dt) run at the end of each time
            // step, and IsUpdating must be true for it to be called.
            MM25DGame.Instance.PhysicsSystem.Add(this);
            IsUpdating = true;

            // State is still its default 0 here, so if both lights already show a valid animation
            // at frame 0, the door is set fully compressed at once, with no sound.
            if (door._wahwee)
            {

                bool light1 = false;
                bool light2 = false;

                foreach (var m in door._wahweelight1.Animations)
                {
                    if (m.Invalid == false)
                    {
                        if (m.CurrentFrame == 0)
                        {
                            light1 = true;
                        }
                    }
                }

                foreach (var m in door._wahweelight2.Animations)
                {
                    if (m.Invalid == false)
                    {
                        if (m.CurrentFrame == 0)
                        {
                            light2 = true;
                        }
                    }
                }

                if (light1 && light2 && State == 0)
                {
                    State = 1;
                    _progress = 1;

                    for (int i = 0; i < _door.Blocks.Count; i++)
                    {
                        _door.Blocks[i].Body.Position = Vector3.Lerp(_blockStartPositions[i], _blockCompressedPositions[i], 1);
                    }
                }
            }

        }



        void IEndOfTimeStepUpdateable.Update(float dt)
        {
            _elapsed += dt;

            // While any block is dynamic, the whole update is skipped, the light check included.
            foreach (var block in _door.Blocks)
            {
                if (block.Body.IsDynamic)
                    return;
            }

            // Example: CompressSpeed 0.05 with State 1 takes 20 steps from 0 to 1, and State 2
            // takes 10. State -1 walks back, and the clamp stops progress at either end.
            if (_elapsed > Globals.GameTick)
            {
                _progress += _door.Parameters.CompressSpeed * _state;

                _progress = MathHelper.Clamp(_progress, 0, 1);
                HandleMotion(dt);

                _elapsed -= dt;
            }



            if (_door._wahwee)
            {
                bool light1 = false;
                bool light2 = false;

                foreach (var m in _door._wahweelight1.Animations)
                {
                    if (m.Invalid == false)
                    {
                        if (m.CurrentFrame == 0)
                        {
                            light1 = true;
                        }
                    }
                }

                foreach (var m in _door._wahweelight2.Animations)
                {
                    if (m.Invalid == false)
                    {
                        if (m.CurrentFrame == 0)
                        {
                            light2 = true;
                        }
                    }
                }

                // The lights only open a door whose State is 0. If player 0's robot, which must be
                // a ProtoMan here, is in PreTeleport, the blocks snap to compressed without sound.
                // Otherwise the sound plays only when the first or last block is on camera, and
                // State 1 lets the blocks slide over the following steps.
                if (light1 && light2 && State == 0)
                {
                    if ((MM25DGame.Instance.Players[0].Robot as ProtoMan).State == EnemyStates.PreTeleport)
                    {
                        State = 1;
                        _progress = 1;

                        for (int i = 0; i < _door.Blocks.Count; i++)
                        {
                            _door.Blocks[i].Body.Position = Vector3.Lerp(_blockStartPositions[i], _blockCompressedPositions[i], 1);
                        }

                        return;
                    }

                    if (_door.Blocks[0].OnCamera() || _door.Blocks[_door.Blocks.Count - 1].OnCamera())
                        AudioPlayer.PlaySfx("door_open");

                    State = 1;

                }
            }

        }

        private void HandleMotion(float dt)
        {
          
                // Lerp by progress puts each block on the straight line between its two stored
                // positions. Index i of both lists matches Blocks[i] because the constructor
                // filled them in Blocks order.
                for (int i = 0; i < _door.Blocks.Count; i++)
                {
                    _door.Blocks[i].Body.Position = Vector3.Lerp(_blockStartPositions[i], _blockCompressedPositions[i], _progress);
                }
         
        }

        /// <summary>
        /// Gets the list of updating managers associated with this updateable, if any.
        /// </summary>
        List<UpdateableManager> ISpaceUpdateable.Managers
        {
            // Returns the update managers that hold this updateable.
            get { return managers; }
        }

        /// <summary>
        /// Gets or sets whether or not the updateable is updating.
        /// </summary>
        public bool IsUpdating
        {
            get;
            set;
        }


        //Manager/update configuration
        List<UpdateableManager> managers = new List<UpdateableManager>();
        bool isSequentiallyUpdated = true;


        /// <summary>
        /// Gets or sets whether or not the updateable updates in parallel with other sequentially updated objects.
        /// Only should be used with a very good understanding of solving techniques and parallelization development.
        /// </summary>
        public bool IsUpdatedSequentially
        {
            get { return isSequentiallyUpdated; }

            set
            {
                // Managers are told only when the value actually changes.
                bool prev = isSequentiallyUpdated;
                isSequentiallyUpdated = value;
                if (value != prev)
                {
                    foreach (var manager in managers)
                    {
                        manager.SequentialUpdatingStateChanged(this);
                    }
                }

            }

        }


        object tag;
        /// <summary>
        /// Gets or sets an object associated with this object.
        /// Commonly used to attach gameplay data to simulation objects.
        /// </summary>
        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        BEPUphysics.ISpace space;

        public ISpace Space
        {
            get { return space; }
        }

        /// <summary>
        /// Both hooks do nothing; the controller needs no setup when it is added to or removed from
        /// a space.
        /// </summary>
        public  virtual void OnAdditionToSpace(BEPUphysics.ISpace newSpace)
        {

        }

        public  virtual void OnRemovalFromSpace(BEPUphysics.ISpace oldSpace)
        {

        }

        /// <summary>
        /// The space can be set only through the explicit ISpaceObject interface, and the public
        /// Space property only reads it.
        /// </summary>
        ISpace ISpaceObject.Space
        {
            get
            {
                return space;
            }
            set
            {
                space = value;
            }
        }
    }
}
