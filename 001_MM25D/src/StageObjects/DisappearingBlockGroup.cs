/*
 * Builds kinematic blocks from stage models and cycles them on a repeating timeline. Each block is
 * visible and solid between its start and end time and hidden and pass-through otherwise. Init
 * reads parallel parameter lists and creates one MeshObject per block. Update first culls by
 * distance: if no block is within 200 units of a player, all are hidden and the timeline does not
 * advance. Otherwise the timeline moves on and each block's state, collision rule, appear sound
 * and animation are set from its window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;

namespace MM25D.StageObjects
{
    public class DisappearingBlockGroup : GameComponent
    {
        public MM25DContentLibBase.DisappearingBlockGroupParameters Parameters;

        /// <summary>
        /// _blocks, _blockVisibilty, _blockStart, _blockEnd and _blockSfx are parallel lists: index
        /// i is the same block, since Init fills them in the same order.
        /// </summary>
        private List<MeshObject> _blocks = new List<MeshObject>();
        private List<bool> _blockVisibilty = new List<bool>();
        private List<float> _blockStart = new List<float>();
        private List<float> _blockEnd = new List<float>();
        private List<bool> _blockSfx = new List<bool>();

        private Stage _s;
        private float _totalElapsed;

        #region IActivatable Members
        public string UniqueName
        {
            get { return Parameters.Name; }
        }
        #endregion

        #region Properties
        public List<MeshObject> Blocks
        {
            get { return _blocks; }
            set { _blocks = value; }
        }
        #endregion

        public DisappearingBlockGroup(Stage s)
            : base(MM25DGame.Instance)
        {
            _s = s;
        }

        public void Init()
        {
            // BlockStart, BlockEnd and PlaySfx are read with the Blocks index, so each needs at
            // least as many entries as Blocks.
            for (int i = 0; i < Parameters.Blocks.Count; i++)
            {
                _blockStart.Add(Parameters.BlockStart[i]);
                _blockEnd.Add(Parameters.BlockEnd[i]);
                _blockSfx.Add(Parameters.PlaySfx[i]);
                _blockVisibilty.Add(false);
                SetupBlock(Parameters.Blocks[i]);
            }
        }

        private void SetupBlock(MM25DContentLibBase.DynamicMeshParameters param)
        {
            Stage.ModelInfo model = _s.GetSingleModel(param.ModelName);

            // The model is shared through the stage, so its root transform is saved and restored
            // at the end; without the restore, the next block from this model would start from
            // this pose. Rotation values are used directly as radians here.
            Matrix saveModelRoot = model.Model.Root.Transform;

            //apply rotation and translation
            model.Model.Root.Transform *= Matrix.CreateFromYawPitchRoll(param.Rotation.Y, param.Rotation.X, param.Rotation.Z);
            model.Model.Root.Transform *= Matrix.CreateTranslation(param.Position);

            Matrix[] boneTransforms = new Matrix[model.Model.Bones.Count];
            model.Model.CopyAbsoluteBoneTransformsTo(boneTransforms);

            ModelMesh rightMesh = model.Model.Meshes[0];
            // Only the first mesh is used, and its Tag must hold a BoundingBox or the cast throws.
            BoundingBox bbox = (BoundingBox)rightMesh.Tag;

            // Max - Min is the full size on each axis, passed as Box width, height and length; a
            // box from (-2,0,-2) to (2,1,2) gives 4 by 1 by 4.
            Vector3 halfExtents = bbox.Max - bbox.Min;

            MeshObject block = new MeshObject(rightMesh, new Box(param.Position, halfExtents.X, halfExtents.Y, halfExtents.Z), _s);

            block.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlock;
            // Kinematic, so gravity and contacts do not move the block.
            block.Body.BecomeKinematic();


            EntityTag bodyTag = new EntityTag();
            bodyTag.Owner = block;
            bodyTag.Type = EntityTag.EntityType.DisappearingBlock;
            block.Body.Tag = bodyTag;
            
            MM25DGame.Instance.PhysicsSystem.Add(block.Body);

            _blocks.Add(block);

            model.Model.Root.Transform = saveModelRoot;
        }

        public void Remove()
        {
            this.Enabled = false;
            foreach (MeshObject block in _blocks)
            {
                if (MM25DGame.Instance.PhysicsSystem != null)
                {
                    // Removal is skipped when there is no physics system or it no longer holds the
                    // body.
                    if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(block.Body))
                        MM25DGame.Instance.PhysicsSystem.Remove(block.Body);
                }
                block.Remove();

            }
            MM25DGame.Instance.Components.Remove(this);
        }
        private float distanceToPlayer(Player player, MeshObject mesh)
        {
            return Vector3.Distance(
                    mesh.Body.Position,
                    player.Robot.Sprite.Body.Position);
        }
        private float DistanceToClosestPlayer(MeshObject mesh)
        {
            float minDistance = float.MaxValue;
            float currentDistance;
            // Checks two players in multiplayer mode and only player 0 otherwise.
            for (int i = 0; i < ((MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER) ?
                                2 : 1); i++)
            {
                currentDistance = distanceToPlayer(MM25DGame.Instance.Players[i], mesh);
                if (currentDistance < minDistance)
                {
                    minDistance = currentDistance;
                }
            }
            return minDistance;
        }


        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics)
            {
                return;
            }

            // With an empty Blocks list minDistance stays at float.MaxValue, so the
            // hide-and-return path below is taken.
            float minDistance = float.MaxValue;
            float currentDistance;
            foreach (MeshObject mesh in Blocks)
            {
                currentDistance = DistanceToClosestPlayer(mesh);
                if (currentDistance < minDistance)
                {
                    minDistance = currentDistance;
                }
            }
            // Returning here before the timeline advances pauses the cycle while every player is
            // away.
            if (minDistance > 200)
            {
                foreach (MeshObject mesh in Blocks)
                {
                    mesh.ShouldBeVisible = false;
                }
                return;
            }
            else
            {
                foreach (MeshObject mesh in Blocks)
                {
                    mesh.ShouldBeVisible = true;
                }
            }


            // The timeline runs in speed-scaled seconds, the unit that TimeLine and the block
            // start and end times use.
            float updateTime = (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            _totalElapsed += updateTime;

            // Wraps by subtracting one period and keeps the overshoot: with TimeLine 4 and
            // _totalElapsed 4.02, the cycle continues at 0.02.
            if (_totalElapsed >= Parameters.TimeLine)
            {
                _totalElapsed -= Parameters.TimeLine;
            }

            for (int i = 0; i < Parameters.Blocks.Count; i++)
            {
                // Both bounds are inclusive: with start 1 and end 2.5, the block is shown from 1
                // to 2.5 seconds of every cycle.
                if (_totalElapsed >= _blockStart[i] && _totalElapsed <= _blockEnd[i])
                {
                    _blockVisibilty[i] = true;
                }
                else
                {
                    _blockVisibilty[i] = false;
                }

                if (_blockVisibilty[i])
                {
                    //check if the block is about to be shown
                    if (!_blocks[i].Visible && _blocks[i].OnCamera() && _blockSfx[i])
                    {
                        AudioPlayer.PlaySfx("appearing_Disappearing_block");
                    }

                    // Visible still held the previous frame's value at the check above, so the
                    // sound plays only on the frame a hidden, on-camera, sound-enabled block
                    // appears.
                    _blocks[i].Visible = true;
                    _blocks[i].Enabled = true;

                    // Defer leaves the decision to the group rules, so the visible block collides.
                    // The hidden branch uses NoNarrowPhasePairCreation, so nothing touches it.
                    _blocks[i].Body.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.Defer;

                    // Play appearing animation when not playing
                    if (_blocks[i].Animations[0].CurrentState != MeshObjectAnimation.State.Playing)
                    {
                        // Animation 0 restarts from the beginning without looping whenever it is
                        // not in the Playing state, so every block needs at least one animation.
                        _blocks[i].Animations[0].Seek(0);
                        _blocks[i].Animations[0].Loop(false);
                        _blocks[i].Animations[0].Play();
                    }
                }
                else
                {
                    _blocks[i].Body.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoNarrowPhasePairCreation;
                    _blocks[i].Enabled = false;
                    _blocks[i].Visible = false;
                }
            }

        }
    }
}
