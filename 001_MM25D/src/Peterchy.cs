/*
 * Drives a walking enemy that patrols along one axis on a character-controller body, turns around
 * when it hits a wall and hurts players through MakeDamage. Init builds the body, adds it and a
 * plane joint to the physics system, fills the damage chart and registers the enemy as a game
 * component. Update then runs every frame: activation and removal checks, an early exit while
 * MoveUp reports true, extra downward velocity, the base update, death at zero life, wall
 * reversal, sprite mirroring and finally the horizontal velocity. A tornado shot hit sets
 * IsGoingUp and flips the sprite offset before the base class applies the damage.
 */
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using MM25DContentLibBase;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.CollisionTests;
using BEPUphysics.MathExtensions;

namespace MM25D
{
    public class Peterchy : Robot
    {
        private float _elapsed = 0f;
        private float WALKINGSPEED = 0.63f;
        private CharacterController _body;
        /// <summary>
        /// Walking sense along the active axis: true means the positive direction and false the
        /// negative one. Init takes it from parameters.mirrored, and a wall hit flips it.
        /// </summary>
        private bool dir;

        public Peterchy() 
        {
            this._className = "Peterchy";
            this._life = 3f;
            AdditionalGravity = new Vector3(0f, 3.5f, 0f);
            this.damageID = damageID.PETERCHY;
            this.damageVal = 4f;
        }


        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // Both activation distances are set to float.MaxValue, the largest threshold a float
            // can hold.
            this.YdistanceActivate = float.MaxValue;
            this.XdistanceActivate = float.MaxValue;
            this._body = new CharacterController(parameters.Position, 12f, 10f, 5f, 1f, 0.04f, CollisionDefinitions.CollisionGroups.NCEnemies, this);
            MM25DGame.Instance.PhysicsSystem.Add(this._body);

            
            damageChart.Add(damageID.MEGABUSTER, 1f);
            damageChart.Add(damageID.TIMEBUSTER, 1f);
            damageChart.Add(damageID.STARCRASH, 1f);
            damageChart.Add(damageID.QUICKBOOMERANG, 1f);
            damageChart.Add(damageID.SEARCHSNAKE, 1f);
            damageChart.Add(damageID.TORNADOSHOT, 1f);
            damageChart.Add(damageID.PHARAOHSHOTS, 1f);
            damageChart.Add(damageID.PHARAOHSHOTM, 1f);
            damageChart.Add(damageID.PHARAOHSHOTL, 1f);
            damageChart.Add(damageID.LASERTRIDENT, 1f);
            UniqueName = parameters.UniqueName;
            _body.Body.Tag = new EntityTag()
            {
                Owner = this
            };

            setInvertMovement(parameters.inverted);
            _sprite = new SpriteObject(_body.Body);
            _sprite.CenterOffsetY = -42f;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets["Peterchy"];
            // The walk sequence is set here but stays frozen until Activate turns animation on.
            _sprite.setAnimationSequence("Walk_left", false, 0, 0f, -1, true);
            _sprite.Animate = false;
            dir = parameters.mirrored;
            MM25DGame.Instance.Components.Add(this);
            // With no second entity, the joint holds the body on the world plane through its spawn
            // point with normal +Z, so it keeps its spawn Z.
            this.popjZ = new PointOnPlaneJoint(_body.Body, null, _body.Position, new Vector3(0f, 0f, 1f), _body.Position);

            MM25DGame.Instance.PhysicsSystem.Add(this.popjZ);

            if (parameters.XAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
            }



            damageChart.Add(damageID.SHADOWBLADE, 2f);


        }

        public override void Activate(object sender)
        {
            base.Activate(sender);
            // The base class decides activation. Animation starts only once _activated is true.
            if (_activated)
            {
                Sprite.Animate = true;
                _sprite.setAnimationSequence("Walk_left", true, 0, 0f, -1, true);
            }
        }


        public override void Deactivate(object sender)
        {
            // Removal depends only on distance. _activated is not cleared here.
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }

        }

        public override void Update(GameTime gameTime)
        {

            if(!_activated)
            {
                Activate(null);
            }


            if (_activated)
            {
                Deactivate(null);
            }

            if (this.MoveUp())
            {
                return;
            }




            // Each frame that gets past MoveUp lowers Y velocity by 3.5 (AdditionalGravity.Y)
            // before base.Update runs, so the fall speeds up frame by frame.
            this._body.Body.LinearVelocity -= AdditionalGravity;


            base.Update(gameTime);

            // Death is checked after base.Update, so any change the base class makes to life this
            // frame is counted.
            if (_life <= 0f)
            {
                this.Kill();
            }


            if (!_activated)
            {
                return;
            }

            // The sign passed (+1 or -1) tells HitWallFront which side is the front, matching dir.
            if (this._body.HitWallFront(this.dir ? 1 : -1))
            {
                this.dir = !this.dir;
            }


            this._elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;

   

            // MirrorHz ends up as dir XOR InvertMovement(). For example, dir true with inverted
            // movement gives false, and dir true without inversion gives true.
            if (dir)
            {
                if(InvertMovement())
                {
                    _sprite.MirrorHz = false;
                }
                else
                {
                    _sprite.MirrorHz = true;
                }


            }
            else
            {
                if (InvertMovement())
                {
                    _sprite.MirrorHz = true;
                }
                else
                {
                    _sprite.MirrorHz = false;
                }
            }



            // 0.63 goes on X when Z is the ignored axis and on Z otherwise, negated when dir is
            // false.
            if(CurrentIgnoredAxisISZ())
            {
                _body.MovementDirection = new Vector3(WALKINGSPEED, 0f, 0f) * (float)(this.dir ? 1 : -1);
            }
            else
            {

                _body.MovementDirection = new Vector3(0f, 0f, WALKINGSPEED) * (float)(this.dir ? 1 : -1);
            }




            // Only X and Z are overwritten, so Y keeps the falling speed built above. With dir
            // true on the X axis and speedPlayer 1, X velocity is 0.63 × 30 = 18.9.
            _body.Body.LinearVelocity = new Vector3(this._body.MovementDirection.X * 30f * Globals.speedPlayer, this._body.Body.LinearVelocity.Y, this._body.MovementDirection.Z * 30f * Globals.speedPlayer);

            MakeDamage();
        }

        public override void Kill()
        {
            base.Kill();
            ExplosionEffect _explosion = new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionRobot, GetOrientation(), 0f);
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }

        public override float TakeDamage(damageID did, float damage)
        {
            // The tornado shot stops the body dead and moves the sprite offset from -42 to +42
            // before normal damage is applied.
            if (did == damageID.TORNADOSHOT)
            {
                IsGoingUp = true;
                Sprite.Body.LinearVelocity = Vector3.Zero;
                _sprite.CenterOffsetY = 42f;

            }

            return base.TakeDamage(did, damage);
        }
    }
}
