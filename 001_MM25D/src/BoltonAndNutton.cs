/*
 * Runs a two-piece enemy that starts hidden, slides a loose part in from the left edge of the
 * camera view, assembles, and then chases the nearest player. Init builds a small sphere sprite
 * for the loose part and a 5-unit box that carries the main sprite, registers the box with physics
 * and the game's components, and hides both. Each Update first tries Activate or Deactivate, then
 * steps the states Idle, Asembling and Chasing. Damage is refused until Chasing, which is also
 * when the box leaves the invincible collision group.
 */
using System;
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class BoltonAndNutton : Robot
    {
        /// <summary>
        /// Running total of game seconds scaled by Globals.speedPlayer; Update adds to it at the
        /// end of each frame.
        /// </summary>
        private float _elapsed;

        /// <summary>
        /// Order matters: TakeDamage tests with &lt; Chasing, so Idle and Asembling both count as
        /// invincible stages.
        /// </summary>
        private enum State
        {
            Idle,
            Asembling,
            Chasing
        }

        private State _state;
        /// <summary>
        /// Box that carries the main sprite and takes the chase velocity; bolton is the separate
        /// sphere-based sprite for the loose part.
        /// </summary>
        private Box _body;
        SpriteObject bolton;
        /// <summary>
        /// Facing flag, toggled in Activate by which side player 0 is on and by inverted movement;
        /// Update mirrors the sprite from it.
        /// </summary>
        bool dir;
        /// <summary>
        /// Speed per axis during the chase, scaled each frame by Globals.speedPlayer.
        /// </summary>
        private float SPEED = 15;
        private int UPDATETIME = 1500;
        private int UPDATEPAUSE = 2000;
        /// <summary>
        /// Grows by each frame's milliseconds and drops by UPDATETIME on each Chasing frame.
        /// </summary>
        private int ticks;
        /// <summary>
        /// Scaled milliseconds the loose part takes to reach the box before assembly starts.
        /// </summary>
        private const float TIMETOASSEMBLE = 750;

        /// <summary>
        /// Scaled milliseconds spent in Idle; divided by TIMETOASSEMBLE it gives the lerp fraction.
        /// </summary>
        private float _elapsedAssembling;
        /// <summary>
        /// Where Activate placed the loose part; the Idle lerp starts here.
        /// </summary>
        private Vector3 startPosBolton;

        public SpriteObject Body {
            get { return _sprite; }
        }

        /// <summary>
        /// Sets identity and base stats only; the physics objects are built in Init, which must run
        /// before Update.
        /// </summary>
        public BoltonAndNutton()
        {
            _className = "BoltonAndNutton";
            _life = 1.0f;
            damageID = damageID.BOLTONANDNUTTON;
            damageVal = 6.0f;
            distanceDeActivate = 300;
        }

        public override void  Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // The loose part is a radius-1 sphere at the spawn point in NABSEnemies, unlike the
            // box, which starts in InvincibleEnemies.
            bolton = new SpriteObject(new Sphere(parameters.Position, 1));
            bolton.TextureResizeFactor = 0.3f;
            bolton.CenterOffsetX = 0;
            bolton.CenterOffsetY = 0;
            bolton.AnimationSet = Globals.AnimationSets["BoltonAndNutton"];
            
            bolton.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            bolton.setAnimationSequence("IdleLeft", false, 0, 0, -1, true);

            damageChart.Add(damageID.SHADOWBLADE, 2.0f);
            damageChart.Add(damageID.SEARCHSNAKE, 1.0f);
            damageChart.Add(damageID.PHARAOHSHOTS, 1.5f);
            damageChart.Add(damageID.PHARAOHSHOTM, 2.0f);
            damageChart.Add(damageID.PHARAOHSHOTL, 2.0f);
            damageChart.Add(damageID.TORNADOSHOT, 0.5f);

            dir = false;
            setInvertMovement(parameters.inverted);

            if (!parameters.XAxisBounded)
            {
                _body = new Box(parameters.Position + new Vector3(0,0,0), 5, 5, 5);
            }
            else
            {
                _body = new Box(parameters.Position + new Vector3(0, 0, 0), 5, 5, 5);
            }
            
            // Starts invincible; Update moves it to NABSEnemies when assembly finishes.
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            // Mass 100 with gravity off, so the box does not fall and its vertical motion comes
            // from the velocity Update sets.
            _body.BecomeDynamic(100);
            _body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_body);

            UniqueName = parameters.UniqueName;

            // The tag points back at this robot, so code holding only the physics body can reach
            // it.
            EntityTag TAG = new EntityTag();
            TAG.Owner = this;
            _body.Tag = TAG;
            // The joint pins the body to a plane through its spawn point with a normal of UnitZ,
            // which keeps it on the 2.5D layer.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, Microsoft.Xna.Framework.Vector3.UnitZ, _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0); //This thing is a brick and won't tip!

            XdistanceActivate = 6000;
            YdistanceActivate = 6000;

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = 0;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("IdleRight" , false, 0, 0, -1, true);
           
            // On a side wall the robot moves along depth (Z), which is why later code checks
            // CurrentIgnoredAxisISZ to choose between X and Z.
            if (parameters.XAxisBounded) //Turn The sprite to face the right way if on the left wall (ISX)
            {
                SetAxis(Orientation.DEPTH);

                _sprite.FullRotateZ = true;

                bolton.RotateZ = true;
                
                bolton.MirrorHz = true;
            }
            // Registering as a game component is what makes Update run each frame.
            MM25DGame.Instance.Components.Add(this);
            
            // Both pieces stay hidden until Activate finds a player in range.
            bolton.toDraw = false;
            
            Sprite.toDraw = false;
            Sprite.Size = 10;
        }

        /// <summary>
        /// Needs the closest player within 6000 units both vertically and along the play axis (X,
        /// or Z on a depth axis, which reuses XdistanceActivate).
        /// </summary>
        public override void Activate(object sender)
        {
            if (CurrentIgnoredAxisISZ())
                _activated = XdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
            else
                _activated = ZdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;

            if (!_activated)
                return;

            // Toggles dir when the box is at or behind player 0 on the play axis; inverted
            // movement then toggles it once more.
            if (CurrentIgnoredAxisISZ())
            {
                if (Body.Body.Position.X <= MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.X)
                    dir = !dir;
            }
            else if (Body.Body.Position.Z <= MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.Z)
                dir = !dir;

            if (this.InvertMovement())
                dir = !dir;

            // Casts a ray along -X to the frustum's left plane; the hit distance moves the loose
            // part back so it enters from the screen edge. Example: box and bolton at X=100, hit
            // at distance 40, so bolton goes to X=60.
            Ray leftRay = new Ray(_body.Position, Vector3.Left);
            float? localPos = leftRay.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Left);
            // With no hit, nothing is placed, no flicker starts and both sprites stay hidden.
            if (localPos != null)
            {
                if (GetOrientation() == Orientation.CONTROLLED)
                {
                    if (CurrentIgnoredAxisISZ())
                        bolton.Body.Position = new Vector3(bolton.Body.Position.X - localPos.Value, _body.Position.Y, _body.Position.Z);
                    else
                        bolton.Body.Position = new Vector3(bolton.Body.Position.X, _body.Position.Y, _body.Position.Z - localPos.Value);
                    _state = State.Idle;
                    bolton.toDraw = true;
                    Sprite.toDraw = true;
                    startPosBolton = bolton.Body.Position;
                    // The flicker marks the approach; Update stops it when assembly begins.
                    Sprite.StartFlicker(20000f, 0.015f);
                }
                else
                {
                    // Every orientation other than CONTROLLED takes the distance off Z.
                    bolton.Body.Position = new Vector3(bolton.Body.Position.X, _body.Position.Y, _body.Position.Z - localPos.Value);
                    _state = State.Idle;
                    bolton.toDraw = true;
                    Sprite.toDraw = true;
                    startPosBolton = bolton.Body.Position;
                    Sprite.StartFlicker(20000f, 0.015f);
                }
            }
        }

        public override void Deactivate(object sender)
        {
            // Removal needs both conditions: farther than distanceDeActivate (300) and off screen.
            if (DistanceToClosestPlayer() > distanceDeActivate && Sprite.Onscreen == false)
            {
                Remove();
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Activate runs each frame until it succeeds; after that, Deactivate runs each frame.
            if (!_activated) Activate(null);
            if (_activated) Deactivate(null);

            base.Update(gameTime);

            // While MoveUp is true, horizontal velocity is zeroed but vertical velocity is kept,
            // and the rest of the frame, including the death check, is skipped.
            if (MoveUp())
            {
                Vector3 velocity = Body.Body.LinearVelocity;
                velocity.X = 0;
                velocity.Z = 0;
                Body.Body.LinearVelocity = velocity;
                return;
            }
            if (_life <= 0) //Only allow Invincibility upon moveUp()
                Kill();

            if (!_activated)
                return;
            MakeDamage();

            ticks += gameTime.ElapsedGameTime.Milliseconds;

            if (_state == State.Idle)
            {
                // Example: with speedPlayer 1 and 16 ms frames, the total passes 750 on the 47th
                // frame.
                _elapsedAssembling += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;

                if (_elapsedAssembling > TIMETOASSEMBLE)
                {
                    _state = State.Asembling;

                    // The loose part is removed, and the box shifts back 2.7 and doubles in width
                    // while the Assembling animation plays once; Idle is queued to follow it.
                    bolton.Remove();
                    Sprite.StopFlicker();
                    Sprite.setAnimationSequence("Assembling", false, 0, 0, -1, false);
                    Sprite.setNextAnimationSequence("Idle");
                    if (CurrentIgnoredAxisISZ())
                        _body.Position = (_body.Position - new Vector3(2.7f, 0, 0));
                    else
                        _body.Position = (_body.Position - new Vector3(0, 0, 2.7f));
                    _body.Width = _body.Width * 2;
                    AudioPlayer.PlaySfx("bolton_and_nutton_assemble");
                }
                else
                {
                    // The fraction stays under 1 here, so the part moves toward a point 7 units
                    // behind the box until assembly takes over.
                    if (CurrentIgnoredAxisISZ())
                        bolton.Body.Position = Vector3.Lerp(startPosBolton, _body.Position - Vector3.UnitX * 7, _elapsedAssembling / TIMETOASSEMBLE);
                    else
                        bolton.Body.Position = Vector3.Lerp(startPosBolton, _body.Position - Vector3.UnitZ * 7, _elapsedAssembling / TIMETOASSEMBLE);
                }                
            }
            else if (_state == State.Asembling)
            {
                // Chasing begins once the animation has moved past Assembling; the forward shift
                // of 2.5 leaves the box 0.2 behind where it stood before assembly.
                if (Sprite.GetAnimSequence().Equals("Assembling") == false)
                {
                    _state = State.Chasing;
                    _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                    if (CurrentIgnoredAxisISZ())
                        _body.Position = (_body.Position + new Vector3(2.5f, 0, 0));
                    else
                        _body.Position = (_body.Position + new Vector3(0, 0, 2.5f));
                }
            }
            else if (_state == State.Chasing)
            {
                Vector3 playerPosition = ClosestPlayer().Robot.Sprite.Body.Position;
                // atY is true when the player is above. That makes the vertical speed negative,
                // before its sign is flipped.
                bool atY = playerPosition.Y > Body.Body.Position.Y;
                bool atZ;
                // atZ is true when the box is at or behind the closest player on the play axis.
                if (CurrentIgnoredAxisISZ())
                    atZ = (Sprite.Body.Position.X - ClosestPlayer().Robot.Sprite.Body.Position.X) > 0 ? false : true;
                else
                    atZ = (Sprite.Body.Position.Z - ClosestPlayer().Robot.Sprite.Body.Position.Z) > 0 ? false : true;
                // X holds the speed along the play axis and Y the vertical speed. Y is negated, and
                // X too unless the inverted velocity below flips it back.
                Vector2 tempSpeed = new Vector2(SPEED, atY ? -SPEED : SPEED);
                tempSpeed *= new Vector2(InvertMovement() ? 1 : -1, -1);
                // Compares the magnitudes of the two heights; within 2 units, the vertical speed
                // becomes 0.
                bool atHeight = Math.Abs(Math.Abs(playerPosition.Y) - Math.Abs(Body.Body.Position.Y)) < 2.0f;
                // Both invert branches give the same sign. Not inverted, tempSpeed.X is -15 and
                // atZ picks 15; inverted, tempSpeed.X is 15 and atZ picks 15. So the box heads
                // toward the player, and up when the player is above, at 15 per axis times
                // Globals.speedPlayer.
                if (CurrentIgnoredAxisISZ())
                {
                    if (InvertMovement())
                        _body.LinearVelocity = new Vector3(atZ ? tempSpeed.X : -tempSpeed.X, atHeight ? 0 : tempSpeed.Y, 0) * Globals.speedPlayer;
                    else
                        _body.LinearVelocity = new Vector3(atZ ? -tempSpeed.X : tempSpeed.X, atHeight ? 0 : tempSpeed.Y, 0) * Globals.speedPlayer;
                }
                else
                {
                    if (InvertMovement())
                        _body.LinearVelocity = new Vector3(0, atHeight ? 0 : tempSpeed.Y, atZ ? tempSpeed.X : -tempSpeed.X) * Globals.speedPlayer;
                    else
                        _body.LinearVelocity = new Vector3(0, atHeight ? 0 : tempSpeed.Y, atZ ? -tempSpeed.X : tempSpeed.X) * Globals.speedPlayer;
                }

                ticks -= UPDATETIME;
            }

            // flip left or right
            if (dir)
            {
                // Mirroring equals dir XOR inverted movement; dir changes only in Activate, so the
                // facing does not follow the chase.
                if (InvertMovement())
                    _sprite.MirrorHz = false;
                else
                    _sprite.MirrorHz = true;
            }
            else if (InvertMovement())
                _sprite.MirrorHz = true;
            else
                _sprite.MirrorHz = false;


            _elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
        }

        public override void Kill()
        {
            base.Kill();
            // Drops a random power-up at the box, passing the sprite's RotateZ flag.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }

        public override float TakeDamage(damageID did, float damage)
        {
            // Returns -1 instead of the base result, so _life is untouched in Idle and Asembling.
            if (_state < State.Chasing) //Invincible until assembled
                return -1;
            if (did == damageID.TORNADOSHOT) //Emergency! require boosterset for tornadoshot!
                IsGoingUp = true;

            return base.TakeDamage(did, damage);
        }
    }
}
