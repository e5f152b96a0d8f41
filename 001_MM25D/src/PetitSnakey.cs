/*
 * Drives a stationary turret enemy on a kinematic box that wakes when a player comes within 250
 * units on both X and Y. Once it is active, a timer starts the sprite's animation every 1.15
 * scaled seconds. On frame 3 the enemy fires a PetitSnakeyProjectile at a player on the side it
 * faces, if one is on screen there. The shot flag then stops the animation when it wraps back to
 * frame 0, so each cycle fires at most once. Mirroring and inversion from the spawn parameters
 * pick both the facing side and the muzzle offset.
 */
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using MM25DContentLibBase;


using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.CollisionShapes.ConvexShapes;

namespace MM25D
{
    public class PetitSnakey : Robot
    {
        private float _elapsed = 0f;
        private Vector3 _size = new Vector3(0.8f, 0.8f, 1f);
        private Box _body;
        private MM25DContentLibBase.SpawnableParameters_PetitSnakey _parameters;
        /// <summary>
        /// Set by a successful Shoot and cleared at animation frame 0. It keeps the same frame-3
        /// pass from firing twice.
        /// </summary>
        private bool shot = false;

   

        public PetitSnakey()
        {
            this._className = "PetitSnakey";
            this.damageID = damageID.PETITSNAKEY;
            this.damageVal = 4f;
        }


        public override void Activate(object sender)
        {
            // Activation is recomputed from scratch, so it needs the nearest player to be within
            // range on both axes at once.
            this._activated = ((this.XdistanceToClosestPlayer() < this.XdistanceActivate) && (this.YdistanceToClosestPlayer() < this.YdistanceActivate));

        }


        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }

        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            damageChart.Add(damageID.SHADOWBLADE, 2f);
            this.XdistanceActivate = 250f;
            this.YdistanceActivate = 250f;
            // parameters must be a SpawnableParameters_PetitSnakey. Otherwise the as-cast yields
            // null and reading inversed below throws.
            SpawnableParameters_PetitSnakey spawnableParameters_SnakeRobot; _parameters = spawnableParameters_SnakeRobot = (parameters as SpawnableParameters_PetitSnakey);
            this._life = 2f;
            this.UniqueName = parameters.UniqueName;
            

            this._body = new Box(parameters.Position, 12f, 12f, 12f, 20f);
            // A kinematic body ignores forces and collision impulses, so the turret stays where it
            // spawned.
            this._body.BecomeKinematic();
            MM25DGame.Instance.PhysicsSystem.Add(this._body);


            damageChart.Add(damageID.SEARCHSNAKE, 2f);
           


            _sprite = new SpriteObject(_body);
            // An inverted (ceiling) snake flips the sprite offset from -42 to +42.
            if (!spawnableParameters_SnakeRobot.inversed)
            {
                _sprite.CenterOffsetY = -42f;
            }
            else
            {
                _sprite.CenterOffsetY = 42f;
            }
            this.popjZ = new PointOnPlaneJoint(this._body, null, this._body.Position, new Vector3(0f, 0f, 1f), this._body.Position);

            MM25DGame.Instance.PhysicsSystem.Add(this.popjZ);

            if (parameters.XAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
            }

            _sprite.TextureResizeFactor = 0.3f;
            _sprite.MirrorHz = spawnableParameters_SnakeRobot.facingRight;
            _sprite.Invert = spawnableParameters_SnakeRobot.inversed;
            _sprite.AnimationSet = Globals.AnimationSets["PetitSnakey"];
            _sprite.setAnimationSequence("Blink", false, 0, 0f, -1, true);
            _sprite.Animate = false;
            MM25DGame.Instance.Components.Add(this);
            this._body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            this._body.Tag = tag;

            // A zero inverse inertia tensor gives infinite rotational inertia, so contacts cannot
            // spin the box.
            this._body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);


        }

        public override void Update(GameTime gameTime)
        {

            // Death is checked first, before activation and the base update.
            if (_life <= 0f)
            {
                Kill();
            }

            if (!_activated)
            {
                Activate(null);
            }

            if (_activated)
            {
                Deactivate(null);
            }

            base.Update(gameTime);
            if(!_activated)
            {
                return;
            }
            MakeDamage();

            // The timer is scaled by speedPlayer. At speedPlayer 1 it restarts the animation about
            // every 1.15 s; at 0.5 it takes 2.3 s.
            _elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            if (_elapsed > 1.15f)
            {
                _sprite.Animate = true;
                _elapsed = 0f;
            }

            // A shot is attempted only on frame 3, only once per cycle and only while the sprite
            // is on screen. When no player is in front, Blink is set again and shot stays false,
            // so a later frame 3 can retry.
            if (_sprite.currentFrame == 3  && !shot && _sprite.Onscreen)
            {
                if (!Shoot())
                {
                    _sprite.setAnimationSequence("Blink", true, 0, 0f, -1, true);
                }
            }

            // After a shot, frame 0 marks the end of the cycle. Animation freezes until the 1.15 s
            // timer restarts it.
            if (_sprite.currentFrame == 0 && shot)
            {
                _sprite.Animate = false;
                shot = false;
            }
               

             
            
        }

        /// <summary>
        /// Decides whether the player's robot lies on the side the sprite faces. On the X
        /// orientation an unmirrored sprite faces -X and a mirrored one faces +X; otherwise an
        /// unmirrored sprite faces +Z and a mirrored one faces -Z. Equal coordinates return false.
        /// </summary>
        private bool CanShootPlayer(Player p)
        {
            Robot robot = p.Robot;

            if (this.GetOrientation() == Orientation.X )
            {
                 if(robot.Sprite.Body.Position.X < _sprite.Body.Position.X && _sprite.MirrorHz == false)
                {
                    return true;
                }
                 else if(robot.Sprite.Body.Position.X > _sprite.Body.Position.X && _sprite.MirrorHz == true)
                {
                    return true;
                }

            }
            else 
            {
                if(robot.Sprite.Body.Position.Z > _sprite.Body.Position.Z && _sprite.MirrorHz == false)
                {
                    return true;
                }
                else if (robot.Sprite.Body.Position.Z < _sprite.Body.Position.Z && _sprite.MirrorHz == true)
                {
                    return true;
                }
            }

            return false;
        }

        private bool Shoot()
        {
            Vector3 targetPosition = Vector3.Zero;

            bool player1IsLegit = false;
            bool player2IsLegit = false;




            player1IsLegit = CanShootPlayer(MM25DGame.Instance.Players[0]);

            // Player 2 is considered only in multiplayer mode.
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
            {
              player2IsLegit = CanShootPlayer(MM25DGame.Instance.Players[1]);
            }

            if (!player1IsLegit && !player2IsLegit)
            {
                targetPosition = Vector3.Zero;
            }
            else if (player1IsLegit && player2IsLegit)
            {
                // When both players qualify, the closest player is the target.
                targetPosition = ClosestPlayer().Robot.Sprite.Body.Position;
            }
            else if (player1IsLegit)
            {
                targetPosition = MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position;
            }
            else if (player2IsLegit)
            {
                targetPosition = MM25DGame.Instance.Players[1].Robot.Sprite.Body.Position;
            }


            // Vector3.Zero serves as the no-target marker.
            if (targetPosition == Vector3.Zero)
            {
                return false;
            }


            shot = true;

            Vector3 shootPosition;

            // The muzzle offset depends on facing and inversion. Mirrored and upright spawns at +4
            // X; unmirrored and upright at -4 X; mirrored and inverted at (+5, +3); unmirrored and
            // inverted at (-3, +2.5).
            if (_sprite.MirrorHz)
            {
                if (_sprite.Invert)
                {
                    shootPosition = _sprite.Body.Position - new Vector3(-5f, -3f, 0f);
                }
                else
                {
                    shootPosition = _sprite.Body.Position - new Vector3(-4f, 0f, 0f);
                }
            }
            else
            {
                if (_sprite.Invert)
                {
                    shootPosition = _sprite.Body.Position + new Vector3(-3f, 2.5f, 0f);
                }
                else
                {
                    shootPosition = _sprite.Body.Position + new Vector3(-4f, 0f, 0f);
                }
            }


            // Passing 0 as the speed keeps the projectile's default of 140.
            PetitSnakeyProjectile projectile = new PetitSnakeyProjectile(shootPosition, 0, Sprite.RotateZ, this, 0);
            // The aim direction runs from the body's centre, not from the muzzle offset, so the
            // path starts at the muzzle parallel to the centre-to-target line.
            projectile.Shoot(_sprite.Body.Position, targetPosition);


            return true;
            
        }

        public override void Kill()
        {
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }
    }
}
