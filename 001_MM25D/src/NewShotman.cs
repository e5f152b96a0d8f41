/*
 * Enemy that, while activated, fires bursts of paired shots to its left and right and lobs special
 * shots at the nearest player when that player is close. Init builds a non-rotating box body, a
 * sprite, a plane joint and its two weapons. Update handles activation and removal by distance,
 * lets both weapons update their owner and cooldown, and then runs two independent timers, one per
 * weapon.
 */
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;
using BEPUphysics.Constraints.TwoEntity.Joints;

namespace MM25D
{
    public class NewShotman : Robot
    {
        /// <summary>
        /// _elapsed and _elapsedS are seconds since the last regular and special shot; the two
        /// counters track shots fired in the current cycle.
        /// </summary>
        private float _elapsed, _shotsFired = 0, _sshotsFired=0, _elapsedS = 0;
        private Box _body;
        private Vector3 _size = new Vector3(0.8f, 0.8f, 1);
        private Weapon _specialWeapon;


        public NewShotman()
            : base()
        {
            _className = "NewShotman";
            this.damageID = damageID.NEWSHOTMAN;
            this.damageVal = 4f;
        }


        public override void Init(SpawnableParametersBase parameters)
        {

            _life = 3;

            UniqueName = parameters.UniqueName;
            _specialWeapon = new NewShotmanSBuster();
            _body = new Box(parameters.Position, 12, 12, 12, 20);
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            damageChart.Add(damageID.QUICKBOOMERANG, 2.0f);
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -42;
            _sprite.TextureResizeFactor = 0.3f;
            distanceActivate = 80;
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);

            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            _sprite.AnimationSet = Globals.AnimationSets[_className];


            _sprite.setAnimationSequence("Idle");
            

            MM25DGame.Instance.Components.Add(this);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;

            _body.Tag = new EntityTag() { Owner = this };

            _weapon = new NewShotmanBuster();

            if (parameters.XAxisBounded)
            {
                SetAxis(MM25D.Orientation.DEPTH);
            }
            // A zero inverse inertia tensor gives the box infinite rotational inertia, so
            // collisions cannot spin it.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();

            damageChart.Add(damageID.SHADOWBLADE, 1);


        }



        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
                Remove();
        }

        public override void Update(GameTime gameTime)
        {
            if (_life <= 0)
                Kill();

            if (!_activated)
                Activate(null);

            if (_activated)
                Deactivate(null);

            // The weapons are updated before any shooting because both Shoot methods rely on the
            // _parent that UpdateByOwner assigns.
            _weapon.UpdateByOwner(this, gameTime);
            _specialWeapon.UpdateByOwner(this, gameTime);

            base.Update(gameTime);
            if (!_activated)
                return;

            MakeDamage();

            _elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
            _elapsedS += (float)gameTime.ElapsedGameTime.TotalSeconds;



            // A regular shot fires every 0.3 s up to three times, and the counter resets after a
            // further 1.5 s. Traced from zero: shots at about 0.3, 0.6 and 0.9 s, reset at 2.4 s,
            // next shot at 2.7 s.
            if (_elapsed > 0.3f && _shotsFired < 3)
            {
                _shotsFired++;
                Shoot();
                _elapsed = (0);
            }
            else if (_elapsed > 1.5f)
            {
                 
                _elapsed = 0;
                
                _shotsFired = 0;

            }

            // At most one special shot every 0.5 s, three per cycle, aimed at the closest player's
            // current position.
            if (_elapsedS > 0.5f && _sshotsFired < 3)
            {
                Vector3 target = Vector3.Zero;
                float distance = float.MaxValue;
                for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                {
                    if (Vector3.Distance(MM25DGame.Instance.Players[i].Robot.Sprite.Body.Position,_body.Position)<distance)
                    {
                        target = MM25DGame.Instance.Players[i].Robot.Sprite.Body.Position;
                        distance = Vector3.Distance(MM25DGame.Instance.Players[i].Robot.Sprite.Body.Position, _body.Position);
                    }
                }

                // With no player within 80 units, Update returns here, so neither the special
                // counter nor the reset check below runs that frame.
                if (distance < 80)
                    ShootSpecial(target);
                else
                    return;
                _sshotsFired++;
                _elapsedS = 0;

            }

            // After the third special shot _elapsedS restarts at zero, so the next cycle opens 3 s
            // later.
            if (!(_sshotsFired < 3)&& _elapsedS>=3)
            
                _sshotsFired = 0;
            


        }


        void Shoot()
        {

            Vector3 spawn = _sprite.Body.Position;
            spawn.Y += 0.45f;
            // The two shots go out in opposite directions along the camera's right vector for this
            // robot. CanShoot is never consulted, so the _elapsed timer alone paces them.
            _weapon.Shoot(spawn, -MM25DGame.Instance.Camera.Right(this));
            _weapon.Shoot(spawn, MM25DGame.Instance.Camera.Right(this));


        }

        void ShootSpecial(Vector3 target)
        {
            _sprite.setAnimationSequence("Shoot");
            _sprite.setNextAnimationSequence("Idle");
            _specialWeapon.Shoot(_body.Position, target);
        }

        public override void Kill()
        {
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }
    }
}
