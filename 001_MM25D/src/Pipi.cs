/*
 * Implements a flying enemy that carries a PipiEgg and releases it when a player comes close. Init
 * makes the body a gravity-free dynamic box that cannot rotate, builds the sprite and controller,
 * and places the egg just below it. Each Update activates or deactivates by player distance, keeps
 * the egg pinned under the body until thrown, and moves at a fixed horizontal speed on the active
 * axis. It releases the egg within 40 units. hasHead and thrownHead make that release happen once.
 */
using System.Collections.Generic;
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
    public class Pipi : Robot
    {
        /// <summary>
        /// Horizontal speed before Globals.speedPlayer scaling; dir false means travel toward
        /// negative X or Z.
        /// </summary>
        float SPEED = 74;
        Box _body;

        PipiEgg egg;

        bool hasHead = true;
        EnemyCharacterController _ecc;
        bool dir;
        bool thrownHead;
        SpriteObject Shead;

        /// <summary>
        /// Returns the sprite, whose Body is the physics box; Update reads the position as
        /// Body.Body.Position.
        /// </summary>
        public SpriteObject Body
        {
            get { return _sprite; }
        }

        public Pipi()
            : base()
        {
            _className = "Pipi";
            _life = 1;

            damageID = damageID.PIPI;
            damageVal = 2;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            egg = new PipiEgg();
             // With both thresholds at float.MaxValue, Activate's comparisons pass for any finite
             // distance, so it activates on its first Update.
             XdistanceActivate = float.MaxValue;
             YdistanceActivate = float.MaxValue;

            this.dir = false;
            
            _body = new Box(parameters.Position, 10, 10, 10);

            this._body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;

            // Mass 10 with gravity off; Update keeps the current Y velocity, so height changes
            // only through other influences.
            _body.BecomeDynamic(10);
            _body.IsAffectedByGravity = false;

            MM25DGame.Instance.PhysicsSystem.Add(this._body);

            UniqueName = parameters.UniqueName;

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            this._body.Tag = tag;
             
            // A zero inverse inertia tensor gives infinite rotational inertia, so collisions
            // cannot spin the box.
            _body.LocalInertiaTensorInverse = new Matrix3X3(0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f);
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -42;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.MirrorHz = !dir;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("FlyEgg",false,0,0,-1);
            _ecc = new EnemyCharacterController(_body, _sprite);

            MM25DGame.Instance.Components.Add(this);

            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), this._body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(this.popjZ);

           if (parameters.XAxisBounded)
               this.SetAxis(Orientation.DEPTH);

            
            this.setInvertMovement(parameters.inverted);

            // This overrides the MirrorHz set from dir above; Update sets the mirroring again
            // every frame.
            this.Sprite.MirrorHz = false;

            // The egg starts 5 units below the sprite's body, is named after this Pipi, and takes
            // the same axis flag.
            egg.Init(_sprite.Body.Position + new Vector3 (0,-5,0), this.UniqueName + "egg", this.CurrentIgnoredAxisISZ());


        }

        /// <summary>
        /// The horizontal distance checked depends on the ignored axis: X distance when Z is
        /// ignored, Z distance otherwise; Y distance is checked in both cases.
        /// </summary>
        public override void Activate(object sender)
        {
            if (this.CurrentIgnoredAxisISZ())
                 this._activated = this.XdistanceToClosestPlayer() < this.XdistanceActivate && this.YdistanceToClosestPlayer() < YdistanceActivate;

            else
                 this._activated = this.ZdistanceToClosestPlayer() < this.XdistanceActivate && this.YdistanceToClosestPlayer() < YdistanceActivate;
        }

        public override void Deactivate(object sender)
        {
            // Removes the Pipi once the closest player is farther than distanceDeActivate.
            if (this.DistanceToClosestPlayer() > this.distanceDeActivate)
            {

                this.Remove();
            }

        }
        
        public override void Update(GameTime gameTime)
        {
             // Activation is retried until it succeeds. After that, each frame checks
             // deactivation, which can call Remove while the rest of this Update still runs.
             if (!_activated)
                 this.Activate(null);
                     if (_activated){
                          this.Deactivate(null);
                     }
             
            base.Update(gameTime);
            _sprite.CenterOffsetY = 0;
            if (MoveUp()) return;

            if (_life <= 0)
                this.Kill();

            // An inactive Pipi neither moves nor deals damage, but still runs base.Update, MoveUp
            // and the kill check.
            if (!_activated) { return; }

            this.MakeDamage();

            if (!thrownHead)
            {
                // Until the throw, the egg is placed 6 units below the body and its velocity is
                // cleared each frame, so it rides along.
                egg.Sprite.Body.Position = this.Body.Body.Position + Vector3.Down * 6;
                egg.Sprite.Body.LinearVelocity = Vector3.Zero;
            }

           // Example: speedPlayer 1 and dir false give -74. With Z ignored the velocity becomes
           // (-74, vy, 0), otherwise (0, vy, -74); the current Y velocity is kept.
           Vector2 mov = new Vector2(SPEED * Globals.speedPlayer, 0) * ((this.dir) ? 1 : -1);
           if (this.CurrentIgnoredAxisISZ())
               this._body.LinearVelocity = new Vector3(mov.X, this._body.LinearVelocity.Y, 0);
           else
               this._body.LinearVelocity = new Vector3(0, this._body.LinearVelocity.Y, mov.X);

        // In DEPTH orientation the sprite mirrors when dir is false; in the other orientation it
        // mirrors when dir is true.
        if (GetOrientation() == Orientation.DEPTH)
        {
            _sprite.MirrorHz = !dir;
        }
        else
        {
            _sprite.MirrorHz = dir;
        }
            

            // && binds tighter than ||, so this reads (Z ignored and X distance < 40) or (Z not
            // ignored and Z distance < 40).
            if (CurrentIgnoredAxisISZ() && XdistanceToClosestPlayer() < 40 || !CurrentIgnoredAxisISZ() &&  ZdistanceToClosestPlayer() < 40)
            {
                if (hasHead)
                {
                    hasHead = false;
                    thrownHead = true;
                    _sprite.setAnimationSequence("Fly",false,0,0,-1);
                    // The egg is launched upward at 60 times speedPlayer and marked dropped;
                    // hasHead stays false afterwards, so this branch runs once.
                    egg.Sprite.Body.LinearVelocity = Vector3.UnitY * 60f * Globals.speedPlayer;
                    egg.dropped = true;
                }

                
            }
           
        }
        public override float TakeDamage(damageID did, float damage)
        {

            // A tornado shot stops the sprite's body and sets IsGoingUp before the base damage is
            // applied.
            if (did == MM25D.damageID.TORNADOSHOT)
            {
            this.Sprite.CenterOffsetY = 42;
            this.Sprite.Body.LinearVelocity = Vector3.Zero;
            this.IsGoingUp = true;
            }
            return base.TakeDamage(did, damage);
        }
        public override void Kill()
        {
            // The base kill runs before the power-up drop, which reads the body position
            // afterwards.
            base.Kill();
            PowerUp.BasicRandomDrop(_body.Position,_sprite.RotateZ);
        }

        public override void Remove()
        {
            // The head sprite is removed first when it is set, then the base removal runs.
            if (Shead != null) Shead.Remove();

            base.Remove();
        }
    }
}
