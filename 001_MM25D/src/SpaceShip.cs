/*
 * Runs a rideable vehicle robot, drawn as a spaceship or a submarine, that waits idle until a
 * ProtoMan player's body touches it and then replaces that player's robot. On boarding, the
 * rider's robot is pulled out of the game components and physics, its life and ammo move to the
 * vehicle, and the camera switches to following it with automatic scrolling. While the vehicle is
 * ridden, SolveInput adds steering, kept inside the camera frustum, on top of a forward scroll
 * velocity. Update watches collision pairs for a landing block, and SolveInput checks for the
 * landing platform; either one calls DetachPlayer, which puts the rider's robot back at the
 * vehicle's position with the remaining life. Damage only counts while someone is riding, and each
 * hit starts a 500 ms blinking window. Kill detaches the rider and then kills the rider's robot as
 * well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;
using BEPUphysics.Collidables;
using MM25DContentLibBase;
using BEPUphysics.Entities.Prefabs;

namespace MM25D
{
    public class SpaceShip : Robot
    {
        /// <summary>
        /// These steering speeds are added on top of the base scroll velocity of 60 along camera
        /// right that SolveInput sets. While scrolling, holding right gives 60+60=120, and holding
        /// left gives 60-80=-20, a slow drift backwards.
        /// </summary>
        private float SPEED = 60f;
        private float BACKWARDSPEED = 80f;
        private float UPDOWNSPEED = 60f;

        private Box body;
        private SpriteObject exhaust;
        private Player player;
        /// <summary>
        /// attached means a player is riding. done is set by DetachPlayer; it stops Update from
        /// boarding again and makes SolveInput hold the vehicle still.
        /// </summary>
        private bool attached;
        private bool done;
        private Robot playerRobot;
        protected float _hurtDuration = 500;
        /// <summary>
        /// Counts down in milliseconds in Update. While it is above zero, TakeDamage ignores hits
        /// and the sprite blinks.
        /// </summary>
        protected float _hurtTime = -1;
        protected float _invSoFar = 0;

        private SpawnableParameters_Spaceship _params;
        private EnemyCharacterController ecc;
        private ExplosionEffect expl2;

        public override void Init(SpawnableParametersBase parameters)
        {
            _params = parameters as SpawnableParameters_Spaceship;
            _className = "SpaceShip";

            // Sprite set 1 switches the class name to Submarine. That name chooses the animation
            // set here and the lower muzzle offset in SolveInput.
            if (parameters.spriteset == 1) //submarine
                _className = "Submarine";

            _uniqueName = parameters.UniqueName;

            _life = 28.0f;

            Vector3 position = Vector3.Zero;
            position = _params.Position;

            // A 15-unit cube used as the collision body. SolveInput moves it by writing its linear
            // velocity directly every frame.
            body = new Box(position, 15, 15, 15);

            // This small box is never added to physics here. It only carries the exhaust sprite,
            // which Update moves to follow the vehicle each frame.
            var tempbox = new Box(Vector3.Zero, 1, 1, 1);

            if (_params.spriteset == 0) //spaceship
            {
                exhaust = new SpriteObject(tempbox);
                exhaust.TextureResizeFactor = 0.3f;
                exhaust.AnimationSet = Globals.AnimationSets[_className];
                exhaust.Size = 100f;
                exhaust.setAnimationSequence("Exhaust", false, 0, 0, -1, true);
                // The exhaust stays hidden until a rider boards.
                exhaust.toDraw = false;
            }

            // Tagged and grouped as a player robot, so tag checks and collision group rules treat
            // the vehicle the way they treat a player's body.
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.PlayerRobot;
            body.Tag = tag;

            body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Player;

            MM25DGame.Instance.PhysicsSystem.Add(body);
            body.Position = position;

            // A joint with no second entity pins the body to the plane through its spawn point
            // with normal Z. The vehicle can then only move in X and Y.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(body, null, body.Position, new Vector3(0, 0, 1), body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            _sprite = new SpriteObject(body);
            _sprite.CenterOffsetY = -36.5f;

            if (parameters.spriteset == 1) //submarine
            {
                _sprite.CenterOffsetY = -30f;
            }

            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.Size = 1f;
            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
            _sprite.CurrentSet = 0;
            _sprite.Size = 5f;

            // Registering as a game component is what makes Update run every frame.
            MM25DGame.Instance.Components.Add(this);
            _sprite.SetBillboarding(false);
            _sprite.MirrorHz = true;

            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);

            // Supplies the wall, ceiling, ground, player and landing-platform probes that
            // SolveInput uses to block movement.
            ecc = new EnemyCharacterController(body, _sprite);

            /* Equip the Mega Buster */
            GenericBuster gb = new GenericBuster();
            this.Weapons.Add(gb);
            this.Weapon = gb;
        }

        /// <summary>
        /// The order matters here. The rider's robot is saved in PlayerRobot before p.Robot is
        /// replaced with this vehicle, so DetachPlayer can restore it. Its component, sprite and
        /// physics body are removed, so it neither updates nor collides during the ride.
        /// </summary>
        public void AttachToPlayer(Player p)
        {
            this.PlayerRobot = p.Robot;
            this.PlayerRobot.Weapon.Reset();
            MM25DGame.Instance.Components.Remove(p.Robot);
            MM25DGame.Instance.Components.Remove(p.Robot.Sprite);
            MM25DGame.Instance.PhysicsSystem.Remove(p.Robot.Sprite.Body);
            p.ClearWeaponIcon();
            // Ammo and life move over from the rider's robot, so the ride continues the same
            // state.
            this.Weapon.Ammo = this.PlayerRobot.Weapon.Ammo;
            this.player = p;
            _sprite.setAnimationSequence(p.RobotName, false, 0, 0, -1, true);
            _life = p.Robot.Life;
            p.Robot = this;
            attached = true;

            /* Change the camera to follow this robot */
            MM25DGame.Instance.Camera.RemoveRobot(this.PlayerRobot);
            MM25DGame.Instance.Camera.AddRobot(this);
            MM25DGame.Instance.Camera.CameraSwitchEnd = _params.CameraSwitch;
            MM25DGame.Instance.Camera.AutomaticScrollDirection = MM25DGame.Instance.Camera.Right(this);
            MM25DGame.Instance.Camera.AutomaticScrollSpeed = 60;

            // In single player the camera bounds and spaceship mode apply at once. The tutorial
            // scroll mode is left unchanged.
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
            {
                MM25DGame.Instance.Camera.SetParamsMinMaxPos(_params.MinPos, _params.MaxPos);

                if (MM25DGame.Instance.Camera.Mode != CameraMode.SCROLLRIGHTTUTORIAL)
                    MM25DGame.Instance.Camera.Mode = CameraMode.SPACESHIP;
            }

            if (_params.spriteset == 0) //spaceship
                this.exhaust.toDraw = true;

            // In multiplayer, bounds and mode change only once every player's robot is a
            // SpaceShip. The return leaves early at the first player still on foot, after the
            // exhaust has already been shown.
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
            {
                foreach (Player pl in MM25DGame.Instance.Players)
                {
                    if (!(pl.Robot is SpaceShip))
                        return;
                }

                MM25DGame.Instance.Camera.SetParamsMinMaxPos(_params.MinPos, _params.MaxPos);

                if (MM25DGame.Instance.Camera.Mode != CameraMode.SCROLLRIGHTTUTORIAL)
                    MM25DGame.Instance.Camera.Mode = CameraMode.SPACESHIP;
            }
        }

        /// <summary>
        /// Does nothing when nobody is riding, so Remove and Kill can call it without checking
        /// first.
        /// </summary>
        public void DetachPlayer()
        {
            if (!attached)
                return;

            player.Robot = PlayerRobot;
            MM25DGame.Instance.Components.Add(player.Robot);
            MM25DGame.Instance.Components.Add(player.Robot.Sprite);
            MM25DGame.Instance.PhysicsSystem.Add(player.Robot.Sprite.Body);
            // The restored robot always gets its first weapon back, whatever it held before
            // boarding.
            player.Robot.Weapon = player.Robot.Weapons[0];
            body.LinearVelocity = Vector3.Zero;

            if (exhaust != null)
                exhaust.toDraw = false;

            attached = false;
            done = true;

            /* Change the camera back to single follow */
            MM25DGame.Instance.Camera.RemoveRobot(this);
            MM25DGame.Instance.Camera.AddRobot(PlayerRobot);

            // The rider reappears where the vehicle is and keeps the vehicle's remaining life.
            player.Robot.Sprite.Body.Position = body.Position;
            player.Robot.Life = _life;
            this.Sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
            // Taking the body out of the broad phase stops it from producing collision pairs.
            // After that, the pair loops in Update find nothing to board or land on.
            body.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase;
        }

        public override void Remove()
        {
            if (attached)
                DetachPlayer();

            base.Remove();
        }

        /// <summary>
        /// Returns -1 without applying damage in any of these cases: the top screen is neither a
        /// StageScreen nor a FadeToBlackPopUp, the first cheat flag is set, a hurt window or
        /// _invSoFar is running, or nobody is riding.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            if (!(MM25DGame.ScreenManager.Peek() is StageScreen ||
                    (MM25DGame.ScreenManager.Peek() is FadeToBlackPopUp)) ||
                Globals.KhatCheats[0] ||
                _hurtTime > 0 ||
                _invSoFar > 0 ||
                attached == false)
                return -1;

            base.TakeDamage(did, damage);
            
            _hurtTime = _hurtDuration;

            if (_life > 0)
            {
                AudioPlayer.PlaySfx("player_hurt");
                // The second effect is stored in expl2 so Update can keep it pinned to the moving
                // vehicle.
                new ExplosionEffect(_sprite.Body.Position + new Vector3(0, 10f, 0), ExplosionEffect.ExplosionType.RobotHurtSmall, GetOrientation(), 0);
                expl2 = new ExplosionEffect(_sprite.Body.Position + new Vector3(0, 0, 0), ExplosionEffect.ExplosionType.RobotHurt, GetOrientation(), 0);
            }

            return Life;
        }

        public Robot PlayerRobot
        {
            set { this.playerRobot = value; }
            get { return this.playerRobot; }
        }

        /// <summary>
        /// The exhaust is removed and set to null here, which is why DetachPlayer and Update check
        /// it before use.
        /// </summary>
        public override void Kill()
        {
            if (exhaust != null)
            {
                exhaust.Remove();
                exhaust = null;
            }

            DetachPlayer();

            // After DetachPlayer, player.Robot is the restored rider, so losing the vehicle also
            // kills the rider.
            player.Robot.Kill();
            base.Kill();
        }

        public override void Update(GameTime gameTime)
        {
            // Runs out of life, or leaving the screen while ridden, destroys the vehicle. The
            // early return skips the rest of Update.
            if (_life <= 0 || (!Sprite.OnScreen() && attached))
            {
                Kill();
                return;
            }

            // Places the exhaust 13 units behind the vehicle and 4 units above it. For a body at
            // (100,50,z), the exhaust goes to (87,54,z).
            if (_params.spriteset == 0)
                exhaust.Body.Position = body.Position - new Vector3(13f, -4f, 0);

            if (expl2 != null)
                expl2.GetSprites()[0].Body.Position = body.Position;

            base.Update(gameTime);

            if (_hurtTime > 0)
            {
                // The sprite is toggled every frame to make it blink. At 16 ms frames, the 500 ms
                // window gives about 31 toggles. The window then ends with the time clamped to 0
                // and the sprite forced visible.
                _hurtTime -= gameTime.ElapsedGameTime.Milliseconds;
                _sprite.toDraw = !_sprite.toDraw;

                if (_hurtTime <= 0)
                {
                    _hurtTime = 0;
                    _sprite.toDraw = true;
                }
            }

            if (_weapon != null)
                _weapon.UpdateByOwner(this, gameTime);

            /* If the player is flying with this spaceship, and hits the landing point of the path,
             * then detach the player and let him go walk */
            if (attached)
            {
                // Touching a stage block tagged SpaceShipLanding ends the ride. done is reset to
                // false afterwards, unlike when the landing platform is detected in SolveInput.
                foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair in body.CollisionInformation.Pairs)
                {
                    if (pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock) ||
                        pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock))
                    {
                        Collidable entity = (pair.BroadPhaseOverlap.EntryA == body.CollisionInformation ?
                           pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable;

                        BEPUphysics.Collidables.MobileCollidables.EntityCollidable other = entity as BEPUphysics.Collidables.MobileCollidables.EntityCollidable;
                        if (other.Tag != null && other.Tag is EntityTag)
                        {
                            if ((other.Tag as EntityTag).Type == EntityTag.EntityType.SpaceShipLanding)
                            {
                                MM25DGame.Instance.Camera.SpeedUpAutomaticScrollCamera();
                                DetachPlayer();
                                done = false;
                            }
                        }
                    }
                }
            }

            /* If nobody is flying in this spaceship, Proto Man can attach to it. */
            if (!attached && !done)
            {
                // Boarding works by finding the player whose body tag equals the touching entity's
                // tag. Only a ProtoMan robot can board.
                foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair in body.CollisionInformation.Pairs)
                {
                    if (pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) ||
                        pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                    {
                        Collidable entity = (pair.BroadPhaseOverlap.EntryA == body.CollisionInformation ?
                           pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable;
                        BEPUphysics.Collidables.MobileCollidables.EntityCollidable other = entity as BEPUphysics.Collidables.MobileCollidables.EntityCollidable;

                        for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                        {
                            if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(other.Entity.Tag))
                            {
                                if (MM25DGame.Instance.Players[i].Robot is ProtoMan)
                                    AttachToPlayer(MM25DGame.Instance.Players[i]);
                            }

                            // Stops scanning players, and the outer loop returns, as soon as one
                            // player has boarded, so only one rider attaches per frame.
                            if (attached)
                                break;
                        }
                    }

                    if (attached)
                        return;
                }
            }
        }

        public override void SolveInput(PlayerInput pinput)
        {
            if (base.Life <= 0)
                return;

            PlayerInput pi = new PlayerInput();
            PlayerIndex p1 = 0, p2;
            // The pause button is read straight from player one's controller instead of from
            // pinput.
            pi.Up = MM25DGame.ScreenManager.input1.GamePads[MM25DGame.ScreenManager.input1.GetControllerId(p1, Configuration.inputButtons.START)][9];
            pi.Down = MM25DGame.ScreenManager.input1.GamePads[MM25DGame.ScreenManager.input1.GetControllerId(p1, Configuration.inputButtons.CANCEL)][10];

            bool the_escape_key = MM25DGame.ScreenManager.input1.IsNewKeyPress(Keys.Escape, null, out p2);
            // Pausing needs all of these: a StageScreen exists, the stage is not a cutscene, a
            // PausePopUp is not already on top, and the in-game menu is hidden. The return then
            // skips all movement for this call.
            if (pi.Up == ButtonStatePlus.JustPressed || the_escape_key) //Player pause
            {
                if (StageScreen.Instance != null)
                    if (!StageScreen.Instance.StageName().Contains("Cutscene"))
                        if (!MM25DGame.ScreenManager.Peek().GetType().Equals(typeof(PausePopUp)))
                            if (Menu_IngameMain.Menu.CurrentState == Menu.State.hidden)
                            {
                                MM25DGame.ScreenManager.AddScreen(new PausePopUp(), null);
                                Globals.paused = true;
                                return;
                            }
            }

            // Any call that does not open the pause screen clears the paused flag.
            Globals.paused = false;

            // Muzzle offset from the body centre, used when shooting. The submarine's gun sits
            // lower, at -5.5 instead of -3.25.
            Vector3 chdir = new Vector3(1, -3.25f, 0);

            if (_className.Equals("Submarine"))
                chdir = new Vector3(1, -5.5f, 0);

            //If we are at the landing spot we can't move, just wait for detach
            if (done)
            {
                body.LinearVelocity = Vector3.Zero;
                return;
            }

            bool moveUp, moveDown, moveLeft, moveRight = false;

            moveUp = moveDown = moveLeft = moveRight = false;

            Sprite.Animate = true;

            if (pinput.Up == ButtonStatePlus.Pressed)
                moveUp = true;
            if (pinput.Down == ButtonStatePlus.Pressed)
                moveDown = true;
            // Left and right count any state except Released, so a fresh press moves the vehicle
            // too. Up and down need Pressed.
            if (pinput.Left != ButtonStatePlus.Released)
                moveLeft = true;
            if (pinput.Right != ButtonStatePlus.Released)
                moveRight = true;

            // Each ray measures the distance from the body to one edge plane of the camera
            // frustum.
            Ray downDirectionRay = new Ray(Sprite.Body.Position, Vector3.Down);
            Ray sideRightDirectionRay = new Ray(Sprite.Body.Position, Vector3.Right);
            Ray sideRightDirectionRay2 = new Ray(Sprite.Body.Position, Vector3.Left);
            Ray upDirectionRay = new Ray(Sprite.Body.Position, Vector3.Up);

            float? distanceDown = downDirectionRay.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Bottom);
            float? distanceSideRight = sideRightDirectionRay.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Right);
            float? distanceSideLeft = sideRightDirectionRay2.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Left);
            float? distanceUp = upDirectionRay.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Top);

            // Ray.Intersects returns null when the plane lies behind the ray. The measurement is
            // then retried in the opposite direction, so the distance is still known.
            if (!distanceSideRight.HasValue)
            {
                sideRightDirectionRay = new Ray(Sprite.Body.Position, Vector3.Left);
                distanceSideRight = sideRightDirectionRay.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Right);
            }

            if (!distanceSideLeft.HasValue)
            {
                sideRightDirectionRay2 = new Ray(Sprite.Body.Position, Vector3.Right);
                distanceSideLeft = sideRightDirectionRay2.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Left);
            }

            // Being within 10 units of a screen edge blocks movement toward that edge.
            if (distanceUp != null && distanceUp < 10)
                moveUp = false;
            if (distanceSideRight != null && distanceSideRight < 10)
                moveRight = false;
            if (distanceSideLeft != null && distanceSideLeft < 10)
                moveLeft = false;
            if (distanceDown != null && distanceDown < 10)
                moveDown = false;


            // Being within 10 units of the left edge while ecc reports a wall means the vehicle is
            // crushed, so it is destroyed.
            if (distanceSideLeft != null && distanceSideLeft < 10 && ecc.HitWall(false))
                Kill();

            // Base velocity: scroll at 60 while clear of walls, in spaceship mode and with
            // scrolling running. Otherwise it is still pushed forward at 60 when at the left edge,
            // and stopped in all other cases.
            if (!ecc.HitWall(false) && !done && MM25DGame.Instance.Camera.Mode == CameraMode.SPACESHIP && !MM25DGame.Instance.Camera.AutomaticScrollStopped)
                body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * 60;
            else if (distanceSideLeft != null && distanceSideLeft < 10)
                body.LinearVelocity = MM25DGame.Instance.Camera.Right(this) * 60;
            else
                body.LinearVelocity = Vector3.Zero;

            if (moveRight && !ecc.HitWallPrecise() && !ecc.HitPlayerFront())
            {
                ecc.HitWall(false);
                body.LinearVelocity += MM25DGame.Instance.Camera.Right(this) * SPEED;
            }

            if (moveLeft && !ecc.HitBackWall() && !ecc.HitBackPlayer())
                body.LinearVelocity += -MM25DGame.Instance.Camera.Right(this) * BACKWARDSPEED;

            if (moveUp && !ecc.HitCeilingPrecise() && !ecc.HitPlayerUp())
                body.LinearVelocity += Vector3.Up * UPDOWNSPEED;

            // Moving down is blocked while resting on the landing platform, the ground or another
            // player.
            if (moveDown && !ecc.OnLandingPlatform() && !ecc.OnGround() && !ecc.OnPlayer())
            {
                ecc.OnGround();
                body.LinearVelocity += Vector3.Down * UPDOWNSPEED;
            }

            // Resting on the landing platform ends the ride here. done stays true, so SolveInput
            // then holds the vehicle still and Update does not let anyone board again.
            if (ecc.OnLandingPlatform())
            {
                MM25DGame.Instance.Camera.SpeedUpAutomaticScrollCamera();
                DetachPlayer();
            }


            /* ...and attack if attack button is pressed. At the point where the gun is on the sprite*/
            if (pinput.Shoot == ButtonStatePlus.Pressed && _weapon.CanShoot())
                _weapon.Shoot(body.Position + chdir, MM25DGame.Instance.Camera.Right(this));
        }
    }
}
