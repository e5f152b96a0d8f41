/*
 * Grows a box-shaped laser beam body and its mesh each frame after a start delay, and stops the
 * growth when the beam touches certain tagged entities. Init must run first. It reads the
 * parameters, orients the box from the direction and rotation, hooks the contact event, finds the
 * MeshObject that shares the body, hides it and tags the body. Activate then makes the mesh
 * visible and sets IsActive, which lets Update call HandleMotion. HandleMotion waits Delay
 * seconds, then each frame adds a fixed step to the box's Width or Length, scales the mesh to
 * match and shifts the position by half the step. Contacts with stage blocks, spikes, other beams
 * or lava call Deactivate.
 */
#region Using Clauses

using System;
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using MM25D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.CollisionTests;
using BEPUphysics.Collidables.Events;
using BEPUphysics.CollisionRuleManagement;

#endregion

namespace MM25D
{
    public class DynamicMeshObjectController_LaserBeam : DynamicMeshObjectControllerBase
    {
        #region Fields

        /// <summary>
        /// Physics body shared with the MeshObject that Init finds. It is cast to Box when resized,
        /// so it must be a Box.
        /// </summary>
        private Entity _body;
        private MM25DContentLibBase.DynamicMeshControllerParameters_LaserBeam _param;
        /// <summary>
        /// Seconds accumulated by HandleMotion and compared against _param.Delay.
        /// </summary>
        private float _elapsed;
        private float _speed;
        /// <summary>
        /// Holds the normalized direction only until the orientation is built. Init then turns it
        /// into a 0/1 mask that HandleMotion uses to pick which position axes move. For example,
        /// direction (1,0,0) becomes (0,1,1).
        /// </summary>
        private Vector3 _dir;
        /// <summary>
        /// Angle in radians, used in the yaw/pitch/roll orientation and by AngleToVector. Values
        /// within 0.1 of 1.6 or 4.71 make the beam grow in Length instead of Width.
        /// </summary>
        private float _rotation;
        /// <summary>
        /// Box width at Init, used to convert growth in world units into mesh scale.
        /// </summary>
        private float _modelOriginalWidth;


        /// <summary>
        /// Set by the first Activate; every later Activate returns at once, so a deactivated beam
        /// cannot be restarted this way.
        /// </summary>
        private bool activated = false;
        /// <summary>
        /// Gates HandleMotion in Update and is cleared by Deactivate.
        /// </summary>
        private bool IsActive = false;
        private MeshObject _mo;
        
        #endregion

        #region Update & Draw

        /// <summary>
        /// False during the start delay. Once HandleMotion sets it, it stays true, so the delay and
        /// the sound happen once per beam.
        /// </summary>
        private bool expanding = false;

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (IsActive)
            {
                // Milliseconds is only the millisecond component of the frame time; HandleMotion
                // divides it by 1000 to get seconds.
                HandleMotion(gameTime.ElapsedGameTime.Milliseconds);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Activate
        /// </summary>
        public override void Activate()
        {
            if (activated) return;

            activated = true;
            IsActive = true;

            // Init hid the mesh, so the beam first appears here. This relies on Init having found
            // _mo.
            _mo.ShouldBeVisible = true;
        }

        /// <summary>
        /// Deactivate
        /// </summary>
        public override void Deactivate()
        {
            // Only halts growth; the mesh stays visible and the body stays in the physics space.
            IsActive = false;
        }

        /// <summary>
        /// Remove
        /// </summary>
        public override void Remove()
        {
            // Takes the body out of physics and this controller out of the game components; the
            // MeshObject itself is not removed here.
            MM25DGame.Instance.PhysicsSystem.Remove(_body);
            MM25DGame.Instance.Components.Remove(this);
        }

        #endregion


        private Vector2 AngleToVector(float angle)
        {
            // Unit vector for the angle. For example, 1.6 gives about (-0.03, 1.0).
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        public override void Init(
            MM25DContentLibBase.DynamicMeshControllerParametersBase param,
            DynamicMeshObject din)
        {
            _body = din.Body;
            _param = (MM25DContentLibBase.DynamicMeshControllerParameters_LaserBeam)param;
            _param.Direction.Normalize();
            _rotation = _param.Rotation;
            _dir = _param.Direction;
            _speed = _param.Speed;
            (_body as Box).Orientation = Quaternion.CreateFromRotationMatrix(Matrix.CreateFromYawPitchRoll(_dir.Y * _rotation, _dir.X * _rotation, _dir.Z * _rotation));
            din.AlwaysDraw = true;
            _body.CollisionInformation.Events.ContactCreated += Events_ContactCreated;
            // Mask step: each component becomes 1 where the direction was zero and 0 where it was
            // not.
            _dir.X = _dir.X == 0f ? 1 : 0;
            _dir.Y = _dir.Y == 0f ? 1 : 0;
            _dir.Z = _dir.Z == 0f ? 1 : 0;
            // Init expects the MeshObject that owns this body to already be in Components; _mo is
            // dereferenced after the loop.
            foreach (var i in MM25DGame.Instance.Components)
            {
                MeshObject mo_ = i as MeshObject;
                if (mo_ != null && mo_.Body == _body)
                {
                    _mo = mo_;
                    _modelOriginalWidth = (_body as Box).Width;
                    _mo.ShouldBeVisible = false;
                    break;
                }
            }
            // The LaserBeam tag lets other beams' contact handlers recognise this body and stop on
            // it.
            EntityTag tag = new EntityTag();
            tag.Owner = _mo;
            tag.Type = EntityTag.EntityType.LaserBeam;
            _mo.Body.Tag = tag;
        }

        private void Events_ContactCreated(
    EntityCollidable sender, 
    Collidable other, 
    CollidablePairHandler pair, 
    ContactData contact)
        {
            // Contacts shallower than one unit are dropped before any other check, including the
            // elevator-stop check.
            if (contact.PenetrationDepth < 1f)   //Ignore things that don't penetrate much.
                return;

            var ec = other as EntityCollidable;
            if (ec == null)
                return;

            // Elevator stops get NoBroadPhase, so that pair produces no further contacts and the
            // beam keeps growing through them.
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.ElevatorStop)
            {
                pair.CollisionRule = CollisionRule.NoBroadPhase;
                return;
            }


            // Each of the four checks matches one EntityTag type and calls Deactivate. Since
            // Deactivate only clears a flag, repeated matches are harmless. Untagged entities and
            // other tag types leave the beam growing.
            if (ec.Entity != null && ec.Entity.Tag is EntityTag && (ec.Entity.Tag as EntityTag).Type == EntityTag.EntityType.StageBlock)
            {
                Deactivate();
            }
            if (ec.Entity != null && ec.Entity.Tag is EntityTag && (ec.Entity.Tag as EntityTag).Type == EntityTag.EntityType.Spike)
            {
                Deactivate();
            }
            if (ec.Entity != null && ec.Entity.Tag is EntityTag && (ec.Entity.Tag as EntityTag).Type == EntityTag.EntityType.LaserBeam)
            {
                Deactivate();
            }
            if (ec.Entity != null && ec.Entity.Tag is EntityTag && (ec.Entity.Tag as EntityTag).Type == EntityTag.EntityType.Lava)
            {
                Deactivate();
            }
        }


        void HandleMotion(float dt)
        {
            // When _elapsed first exceeds Delay, the excess is kept. For example, 2.03 with Delay
            // 2 becomes 0.03.
            _elapsed += dt/1000f;
            if (_elapsed > _param.Delay&& !expanding)
            {
                _elapsed -= _param.Delay;
                expanding = true;
                if(_param.PlaySfx)
                AudioPlayer.PlaySfx("quick_beam");
            }
            if (!expanding)
            {
                return;
            }
            // Each expanding frame grows by a fixed step, _speed * Globals.speedPlayer, whatever
            // the frame time. The mesh scale grows by step / _modelOriginalWidth. For example,
            // speed 0.5, speedPlayer 2 and original width 4 give 1 unit of box growth and 0.25 of
            // scale per frame.
            Box body = _body as Box;
            Vector2 d = AngleToVector(_rotation);
            if (Math.Abs(_rotation - 1.6f) < 0.1f)
            {
                _mo.Scale = new Vector3(_mo.Scale.X, _mo.Scale.Y, _mo.Scale.Z + _speed * Globals.speedPlayer / _modelOriginalWidth);
                body.Length = body.Length + _speed*Globals.speedPlayer;
            }
            else if (Math.Abs(_rotation - 4.71f) < 0.1f)
            {
                _mo.Scale = new Vector3(_mo.Scale.X, _mo.Scale.Y,  _mo.Scale.Z + _speed * Globals.speedPlayer / _modelOriginalWidth);
                body.Length = body.Length + _speed * Globals.speedPlayer;
            }
            else
            {
                _mo.Scale = new Vector3(_mo.Scale.X + _speed * Globals.speedPlayer / _modelOriginalWidth, _mo.Scale.Y, _mo.Scale.Z);
                body.Width = body.Width + _speed*Globals.speedPlayer;
            }
            // The three blocks are separate ifs. A direction along one axis leaves exactly one
            // mask component at 0, so only one block runs. Axes with mask 0 keep their position;
            // axes with mask 1 move by minus step/2 times a component of d.
            if (_dir.Z == 0f)
            {
                body.Position = new Vector3(_dir.X == 0f ? body.Position.X : 
                                            _dir.X * (body.Position.X -  _speed * Globals.speedPlayer / 2f * d.X), 
                                            _dir.Y == 0f ? body.Position.Y : 
                                            _dir.Y * (body.Position.Y - _speed * Globals.speedPlayer / 2f * d.Y), 
                                            _dir.Z == 0f ? body.Position.Z : 
                                            _dir.Z * (body.Position.Z - _speed * Globals.speedPlayer / 2f * d.Y));
            }
            // Direction along Y. Near the 1.6 and 4.71 rotations only Z moves, by plus step/2
            // times d.Y; otherwise X and Z move.
            if (_dir.Y == 0f)
            {
                if (Math.Abs(_rotation - 1.6f) < 0.1f)
                {
                    body.Position = new Vector3(body.Position.X, body.Position.Y, _dir.Z == 0f ? body.Position.Z : _dir.Z * (body.Position.Z + _speed * Globals.speedPlayer / 2f * d.Y));
                }
                else if (Math.Abs(_rotation - 4.71) < 0.1)
                {
                    body.Position = new Vector3(body.Position.X, body.Position.Y, _dir.Z == 0f ? body.Position.Z : _dir.Z * (body.Position.Z + _speed * Globals.speedPlayer / 2f * d.Y));
                }
                else
                {
                    body.Position = new Vector3(_dir.X == 0f ? body.Position.X : 
                                                _dir.X * (body.Position.X -  _speed * Globals.speedPlayer / 2f * d.X), 
                                                _dir.Y == 0f ? body.Position.Y : 
                                                _dir.Y * (body.Position.Y - _speed * Globals.speedPlayer / 2f * d.X),
                                                _dir.Z == 0f ? body.Position.Z : 
                                                _dir.Z * ( body.Position.Z - _speed * Globals.speedPlayer / 2f * d.Y));
                }
            }
            if (_dir.X == 0f)
            {
                // Direction along X. X always moves by minus step/2 times d.Y, whatever the mask.
                body.Position = new Vector3(body.Position.X - _speed * Globals.speedPlayer / 2f * d.Y, 
                                            _dir.Y == 0f ? body.Position.Y : 
                                            _dir.Y * (body.Position.Y - _speed * Globals.speedPlayer / 2f * d.X), 
                                            _dir.Z == 0f ? body.Position.Z : 
                                            _dir.Z * (body.Position.Z - _speed * Globals.speedPlayer / 2f * d.Y));
            }
        }
        public string UniqueName {
            // Read from the parameters, so it is valid only after Init.
            get { return this._param.UniqueName; }
        }
    }
}
