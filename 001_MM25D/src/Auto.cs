/*
 * A scripted Auto character for cutscenes, built on ProtoMan's movement and damage handling with
 * its own body, sprite, animations and damage table. The constructor only tunes gravity and jump
 * speed, so InitCutscene must run before the object is usable. InitCutscene builds the physics
 * controller, sprite, collision tag and depth lock, then registers the object with the physics
 * system and the game's component list. Cutscene code picks poses through SetState. Update plays a
 * rage animation once a hurt spell has run out.
 */
using System;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities;
using BEPUphysics.MathExtensions;
using MM25DContentLibBase;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25D.Weapons;
using Microsoft.Xna.Framework.Graphics;
using MM25D;
using Microsoft.Xna.Framework.Input;
using MM25DContentLibBase;
using MM25D;

namespace MM25D
{
    public class Auto : ProtoMan
    {
        public Auto()
            : base()
        {
            AdditionalGravity = new Vector3(0, 6.5f, 0);
            // This value is copied into the controller inside InitCutscene, so it only affects
            // controllers built after this point.
            JumpSpeed = 170f;
            
        }
        public void InitCutscene(SpawnableParametersBase parameters)
        {
            Parameters = parameters;
            _className = "Auto";
            _life = 28;
            Vector3 pos = Vector3.Zero;
            // Any other parameter type leaves the spawn point at Vector3.Zero.
            if (parameters is SpawnableParameters_Player)
                pos = (parameters as SpawnableParameters_Player).Position;
        
            _newbody = new CharacterController(pos, 15, 8f, 4.5f, 1, 40f, CollisionDefinitions.CollisionGroups.Player, this);            
            _newbody.JumpSpeed = JumpSpeed;
            MM25DGame.Instance.PhysicsSystem.Add(_newbody);


            _sprite = new SpriteObject(_newbody.Body);
            _sprite.CenterOffsetY = -36.5f;
            _sprite.TextureResizeFactor = 0.3f;

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.PlayerRobot;
            _newbody.Body.Tag = tag;

            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Player;
            _newbody.Body.Position = pos;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.AlwaysVisible = true;
            // A plane with normal (0,0,1) through the spawn point holds the body at its spawn Z,
            // keeping the movement two-dimensional.
            popjZ = new PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position, new Vector3(0, 0, 1), _newbody.Body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            SetAxis(Orientation.HORIZONTAL);
            State = EnemyStates.Idle;

            // Inverts whatever facing SetAxis left, so Auto starts facing the other way.
            Sprite.MirrorHz = !Sprite.MirrorHz;
            MM25DGame.Instance.Components.Add(this);
            // Both the sprite and the controller are exempt from time stop, so Auto keeps
            // animating and moving while other objects are frozen.
            _sprite.AffectedByTimeMan = false;
            _newbody.AffectedByTimeStop = false;
            // Per-weapon damage factors for this character, ranging from 0.25 for TORNADOSHOT to 2
            // for MEGABUSTER and PHARAOHSHOTL.
            damageChart.Add(damageID.MEGABUSTER, 2);
            damageChart.Add(damageID.PHARAOHSHOTM, 1.5f);
            damageChart.Add(damageID.PHARAOHSHOTL, 2);
            damageChart.Add(damageID.LASERTRIDENT, 0.5f);
            damageChart.Add(damageID.QUICKBOOMERANG, 1);
            damageChart.Add(damageID.SEARCHSNAKE, 1);
            damageChart.Add(damageID.SHADOWBLADE, 1);
            damageChart.Add(damageID.STARCRASH, 1);
            damageChart.Add(damageID.TIMEBUSTER, 1);
            damageChart.Add(damageID.TORNADOSHOT, 0.25f);
        }
        /// <summary>
        /// Set whenever the Hurt state is seen and cleared once the Rage animation has been
        /// started, so each hurt spell triggers the animation once.
        /// </summary>
        bool rage = false;
        /// <summary>
        /// Maps a cutscene pose name to a looping animation; unknown names are ignored and leave
        /// the current animation playing.
        /// </summary>
        public void SetState(string state)
        {
            switch (state)
            {
                case "Idle":
                    this._sprite.setAnimationSequence("Idle", false, 0, 0f, -1, true);
                    break;

                case "Lever":
                    this._sprite.setAnimationSequence("Lever", false, 0, 0f, -1, true);
                    break;

                default:
                    break;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            MakeDamage();
            
            if (state == EnemyStates.Hurt)
            {
                rage = true;
            }
			
            // Waits until the hurt timer has run out, then stops the body so the rage pose plays
            // in place.
            if (rage && _hurtTime <= 0)
            {
                Sprite.Body.LinearVelocity = Vector3.Zero;
                _sprite.setAnimationSequence("Rage", false, 0, 0f, -1, true);
                rage = false;
            }
			
            if (_life <= 0)
                Kill();
        }
    }
}
