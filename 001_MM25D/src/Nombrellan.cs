/*
 * Implements a falling enemy made of two physics boxes: a wide body and a narrow handle kept below
 * it, both tagged with this object as owner. Init builds both boxes, the damage chart, the sprite
 * and a plane joint. SetDirection, called after Init, fixes a constant velocity. Update re-applies
 * that velocity each frame, drags the handle along with the body, and deals contact damage from
 * both boxes. It removes itself once it is outside the camera frustum and its lifetime has run
 * out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using BEPUphysics.BroadPhaseEntries;
using MM25D;
using static MM25D.CollisionDefinitions;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionTests;
using BEPUphysics.PositionUpdating;
using MM25DContentLibBase;
using BEPUphysics.MathExtensions;
namespace MM25D
{
    public class Nombrellan : Robot
    {
        Box _body;
        Box _handle;
        /// <summary>
        /// Magnitude given to the direction after normalizing. lifetime is in milliseconds, counted
        /// with Globals.speedPlayer scaling.
        /// </summary>
        float FALLINGSPEED = 36;
        float lifetime = 5000;
        float elapsedtime;
        Vector3 LinearVelocity;


        public Nombrellan() : base()
        {
            _className = "Nombrellan";
            _life = 2f;
            damageVal = 4;
        }

        /// <summary>
        /// Needs Init first, because it writes _body. The direction is normalized and scaled to
        /// FALLINGSPEED, then one axis is dropped. Example: dir (1,-1,0) gives about
        /// (25.5,-25.5,0); in DEPTH orientation X is zeroed, leaving (0,-25.5,0), so dropping an
        /// axis can leave the speed below 36.
        /// </summary>
        public void SetDirection(Vector3 dir)
        {
            LinearVelocity = new Vector3(dir.X, dir.Y, dir.Z) * Globals.speedPlayer;
            LinearVelocity.Normalize();
            LinearVelocity *= FALLINGSPEED;
            if (GetOrientation() == Orientation.DEPTH)
            {
                LinearVelocity.X = 0;
                _body.LinearVelocity = LinearVelocity * Globals.speedPlayer;
            }
            else
            {
                LinearVelocity.Z = 0;
                _body.LinearVelocity = LinearVelocity * Globals.speedPlayer;
            }
               
        }

        public override float TakeDamage(damageID did, float damage)
        {

            // A tornado shot stops the sprite's body and sets IsGoingUp before the base damage is
            // applied.
            if (did == MM25D.damageID.TORNADOSHOT)
            {
                Sprite.CenterOffsetY = 42;
                Sprite.Body.LinearVelocity = Vector3.Zero;
                IsGoingUp = true;
            }
            return base.TakeDamage(did,damage);
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            _body = new Box(parameters.Position, 20, 8, 20);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;

            // The handle has the same group and tag as the body, so a hit on either box resolves
            // to this enemy; Update sets its position from the body every frame rather than
            // through a joint.
            _handle = new Box(parameters.Position, 6, 15, 6);
            _handle.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;

            damageChart.Add(damageID.MEGABUSTER, 1);
            damageChart.Add(damageID.TIMEBUSTER, 1);
            damageChart.Add(damageID.STARCRASH, 2);
            damageChart.Add(damageID.QUICKBOOMERANG, 1);
            damageChart.Add(damageID.SEARCHSNAKE, 1);
            damageChart.Add(damageID.TORNADOSHOT, 1);
            damageChart.Add(damageID.SHADOWBLADE, 2);
            damageChart.Add(damageID.PHARAOHSHOTS, 1);
            damageChart.Add(damageID.PHARAOHSHOTM, 1);
            damageChart.Add(damageID.PHARAOHSHOTL, 1);
            damageChart.Add(damageID.LASERTRIDENT, 1);
            EntityTag tag = new EntityTag();
            tag.Owner = this;

            this._body.Tag = tag;
            this._handle.Tag = tag;

            
            UniqueName = parameters.UniqueName;
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -10;
            _sprite.Size = 13;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Falling");

            // The joint keeps the body's anchor on the plane through its start point whose normal
            // is the Z axis.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), this._body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(this.popjZ);

            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.PhysicsSystem.Add(_handle);
            MM25DGame.Instance.Components.Add(this);
            // XAxisBounded true passes orientation value 1, false passes 0.
            SetAxis((Orientation)(parameters.XAxisBounded ? 1 : 0));
        }

        public override void Update(GameTime gameTime)
        {
            elapsedtime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            // Overwriting the velocity every frame holds the fall at the value from SetDirection,
            // whatever the physics step did to it.
            this._body.LinearVelocity = LinearVelocity * Globals.speedPlayer;
            // Keeps the handle 7 units below the body's centre.
            _handle.Position = _body.Position + Vector3.Down*7;
            base.Update(gameTime);
            // Both conditions are required: an umbrella past 5000 ms that is still visible keeps
            // falling, and one that leaves view early stays until its lifetime runs out.
            if (MM25DGame.Instance.Camera.BoundingFrustum.Contains(_sprite.Body.Position) == ContainmentType.Disjoint && elapsedtime >= lifetime)
            {
                Remove();
                
            }
            // When MoveUp reports true, the kill check and contact damage are skipped for this
            // frame.
            if (MoveUp()) return;
            
            if (_life <= 0)
                Kill();
            this.MakeDamage();
            // The body deals damage through the default MakeDamage; the handle uses its own call
            // with the NOMBRELLAN id and damageVal 4.
            this.MakeDamage(_handle, damageID.NOMBRELLAN, damageVal);
           
           
        }
        public override void Kill()
        {
            PowerUp.BasicRandomDrop(_body.Position,_sprite.RotateZ);
            base.Kill();
        }

        public override void Remove()
        {
            // The handle is taken out of the physics space only if it is still there; base.Remove
            // runs afterwards.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_handle))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(_handle);
            }
            base.Remove();
            
        }
    }
}
