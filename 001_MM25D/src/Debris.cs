/*
 * A piece of debris that explodes into view, falls under gravity applied by hand, and damages
 * players it touches. Init builds a small non-rotating box in the enemy-weapon collision group,
 * chooses one of two sprites at random, locks the box to its depth plane and faces the sprite
 * toward the nearest player. The activation ranges are the largest float, so the first Update
 * activates it and plays the explosion sound and effect. Later Updates apply falling and contact
 * damage. The debris is removed after 2000 ms once it is off screen, or as soon as its animation
 * name is empty.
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
    public class Debris : Robot
    {
        public SpriteObject Body
        {
            get
            {
                return _sprite;
            }
        }
        BEPUphysics.Entities.Prefabs.Box _body;
        EnemyCharacterController _ecc;
        /// <summary>
        /// Milliseconds; compared against _elapsed, which counts only after activation.
        /// </summary>
        float lifetime = 2000;

        public Debris()
            : base()
        {
            _className = "Debris";
            AdditionalGravity = new Vector3(0, 3f, 0);
            _life = 3;
            this.damageID = damageID.DEBRIS;
            damageVal = 10;
        }
        /// <summary>
        /// Picks "A" or "B" with equal odds; Next(0, 2) returns 0 or 1.
        /// </summary>
        public void ChangeSpriteCutscene()
        {
            Random r = new Random();
            if (r.Next(0, 2) == 0)
            {
                _sprite.setAnimationSequence("A", false, 0, 0f, -1, true);
            }
            else
            {
                _sprite.setAnimationSequence("B", false, 0, 0f, -1, true);
            }
        }
        
        public override void Init(SpawnableParametersBase parameters)
        {
            // Any finite distance is below float.MaxValue, so Activate succeeds on the first
            // Update.
            XdistanceActivate = float.MaxValue;
            YdistanceActivate = float.MaxValue;


            _body = new Box(parameters.Position, 7, 7, 8);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            // Mass 40. Gravity is then switched off and applied by hand in Update.
            _body.BecomeDynamic(40);
            _body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_body);

            UniqueName = parameters.UniqueName;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            // A zero inverse inertia tensor gives the body infinite rotational inertia, so
            // collisions never spin it.
            _body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = 0;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            Random r = new Random();
            if (r.Next(0, 2) == 0)
            {
                _sprite.setAnimationSequence("C", false, 0, 0f, -1, true);
            }
            else
            {
                _sprite.setAnimationSequence("D", false, 0, 0f, -1, true);
            }            
            MM25DGame.Instance.Components.Add(this);
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);
            setInvertMovement(parameters.inverted);
            // This facing is replaced below by facing toward the closest player.
            if (InvertMovement())
                _sprite.MirrorHz = false;
            else
                _sprite.MirrorHz = true;
            _ecc = new EnemyCharacterController(_body, _sprite);

            if (CurrentIgnoredAxisISZ()) //is X axis on
            {
                // When the debris X is greater than the player's X the result is 0, so the sprite
                // is not mirrored; at or left of the player it is mirrored.
                _sprite.MirrorHz = (_sprite.Body.Position.X - ClosestPlayer().Robot.Sprite.Body.Position.X > 0 ? 0 : 1) == 1;
            }
            else
            {
                _sprite.MirrorHz = (_sprite.Body.Position.Z - ClosestPlayer().Robot.Sprite.Body.Position.Z > 0 ? 0 : 1) == 1;
            }
            // In depth mode the facing from the Z comparison is inverted.
            if (!CurrentIgnoredAxisISZ())
                _sprite.MirrorHz = !_sprite.MirrorHz;
        }

        public override void Activate(object sender)
        {
            // Uses the X distance in side-view mode and the Z distance in depth mode; both are
            // checked against XdistanceActivate.
            if (CurrentIgnoredAxisISZ())
                _activated = XdistanceToClosestPlayer() < XdistanceActivate &&
                            YdistanceToClosestPlayer() < YdistanceActivate;
            else
                _activated = ZdistanceToClosestPlayer() < XdistanceActivate &&
                            YdistanceToClosestPlayer() < YdistanceActivate;
            if (_activated)
            {
                AudioPlayer.PlaySfx("explosion_a");
                // Update calls Activate only while not yet activated, so this explosion plays
                // once.
                new ExplosionEffect(Sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionB, GetOrientation(), 0);
            }
        }
        float _elapsed = 0;
        public override void Update(GameTime gameTime)
        {

            if (!_activated)
                Activate(null);
            if (!_activated)
                return;

            _elapsed += gameTime.ElapsedGameTime.Milliseconds;
            // Both conditions must hold: debris still on screen stays past 2000 ms.
            if (_elapsed >= lifetime && !Sprite.OnScreen())
            {
                Remove();
                return;
            }

            base.Update(gameTime);
            // The subtraction is per frame and not scaled by time. With speedPlayer 1 and
            // AdditionalGravity (0,3,0), Y velocity drops by 3 every frame, on top of engine
            // gravity scaled by frame seconds and speedPlayer to the fourth power.
            _body.LinearVelocity -= AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer;
            _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer *
                                    (float)(gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer) * Globals.speedPlayer;
            MakeDamage();
            // An empty animation name removes the debris straight away.
            if (Sprite.GetAnimSequence().Equals(""))
                Remove();
        }
    }
}
