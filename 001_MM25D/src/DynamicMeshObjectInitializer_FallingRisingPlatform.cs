/*
 * Moves a mesh object's body up or down by a set distance when a player stands on it, then carries
 * it back, shifting the standing player by every step the body makes. Initialize reads a numeric
 * id and the word "rising" from the object's unique name. These choose the travel distance, the
 * direction and per-id timing values; it then tags the body and registers the component. Update
 * sends each frame to UpdateSinking or UpdateRising according to the direction. Both share the
 * falling, rising and Speed state, move the body by Speed units per frame with acceleration and a
 * cap, and snap to each end point before switching leg.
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
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.MathExtensions;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.NarrowPhaseSystems.Pairs;


namespace MM25D
{
    public class DynamicMeshObjectInitializer_FallingRisingPlatform : GameComponent
    {
        MeshObject meshObject;
        /// <summary>
        /// falling and rising are the two movement legs, and when both are false the platform is
        /// idle and waiting for a player. In sinking mode falling is the outward leg; in rising
        /// mode it is the return leg.
        /// </summary>
        bool falling = false;
        bool playerstanding = false;
        bool rising= false;
        /// <summary>
        /// True for a platform that moves down when stood on. Initialize clears it when the name
        /// contains "rising".
        /// </summary>
        bool sinking = true;
        private float _elapsedTime = 0f;

        Entity _body;

        /// <summary>
        /// startPos is the rest position. endPos is startPos moved on Y by the distance that
        /// Initialize picks from the id.
        /// </summary>
        Vector3 startPos;

        Vector3 endPos;

        bool pastplayerstanding = false;

        /// <summary>
        /// Initialize sets these per id; ids that its timing switches do not list keep these
        /// defaults.
        /// </summary>
        float TIMEFALLING = 1000;
        float TIMERISING = 1200;

        /// <summary>
        /// The primary values drive the outward leg and the Back values drive the return leg. Each
        /// acceleration adds to Speed per second of frame time, while Speed itself is a distance
        /// moved per frame, so the caps allow at most 9 units per frame outward and 1 unit per
        /// frame back.
        /// </summary>
        float ACCELERATIONPRIMARY = 6f;
        float ACCELERATIONBACK = 10f;
        float MAXSPEEDPRIMARY = 9f;
        float MAXSPEEDBACK = 1f;
        float Speed = 0f;

        bool playedSfx = false;

        public DynamicMeshObjectInitializer_FallingRisingPlatform()
            : base(MM25DGame.Instance)
        {

        }

        public void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
        }

        public void Initialize(MeshObject meshObject)
        {
            this.meshObject = meshObject;

            String platNAME = meshObject.UniqueName;

            // The id is the three characters starting seven from the end of the name; for a
            // 20-character name these are characters 13 to 15. A name shorter than seven
            // characters makes Substring throw, and text that is not a number leaves id at 0.
            string idText = platNAME.Substring(platNAME.Length - 7, 3);
            int id = 0;
            int.TryParse(idText, out id);
            int distance = 0;

            // An id not listed here, including 0, keeps distance 0. Then endPos equals startPos,
            // and a triggered move snaps through both legs within a frame or two.
            switch (id)
            {
                case 1:
                    distance = 20;
                    break;
                case 2:
                    distance = 20;
                    break;
                case 3:
                    distance = 50;
                    break;
                case 4:
                    distance = 40;
                    break;
                case 5:
                    distance = 30;
                    break;
                case 30:
                    distance = 20;
                    break;
                case 31:
                    distance = 20;
                    break;
                case 32:
                    distance = 90;
                    break;
                case 33:
                    distance = 30;
                    break;
                case 34:
                    distance = 80;
                    break;
                case 35:
                    distance = 50;
                    break;
                default:
                    break;
            }


            startPos = meshObject.Body.Position;
            // Only the name decides direction. With "rising" the end point is above the start and
            // UpdateRising is used; otherwise it is below and UpdateSinking is used.
            if (platNAME.Contains("rising"))
            {
                endPos = startPos + (Vector3.Up * distance);
                sinking = false;
            }
            else
            {
                endPos = startPos + (Vector3.Down * distance);
            }
            if (sinking == true)
            {
                // Timings change only for ids 1–5 in this branch and ids 30–33 in the rising
                // branch. For example, a rising platform with id 34 gets distance 80 but keeps
                // 1000 and 1200.
                switch (id)
                {
                    case 1:
                       
                        TIMEFALLING = 1000;
                        TIMERISING = 1500;
                        break;
                    case 2:
                        TIMEFALLING = 500;
                        TIMERISING = 750;
                        break;
                    case 3:
                        TIMEFALLING = 600;
                        TIMERISING = 1200;
                        break;
                    case 4:
                         TIMEFALLING = 480;
                        TIMERISING = 960;
                        break;
                    case 5:
                        TIMEFALLING = 360;
                        TIMERISING = 720;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (id)
                {
                    case 30:
                        TIMEFALLING = 1500;
                        TIMERISING = 1000;
                        break;
                    case 31:
                        TIMEFALLING = 500;
                        TIMERISING = 750;
                        break;
                    case 32:
                        TIMEFALLING = 2000;
                        TIMERISING = 1000;
                        break;
                    case 33:
                        TIMEFALLING = 666;
                        TIMERISING = 333;
                        break;
                    default:
                        break;
                }
            }
         
            _body = meshObject.Body;

            // A zero inverse inertia keeps contacts from spinning the body. Both update methods
            // set it again every frame.
            _body.LocalInertiaTensorInverse = new Matrix3X3();
            EntityTag tag = new EntityTag();
            tag.Owner = meshObject;
            tag.Type = EntityTag.EntityType.FallingPlatform;
            meshObject.Body.Tag = tag;
     

            MM25DGame.Instance.Components.Add(this);
        }

        void UpdateSinking(GameTime gameTime)
        {
            // pastplayerstanding keeps last frame's value, and playerstanding and playerstand are
            // rebuilt each frame. If several ProtoMan players stand here, the last one in the list
            // is the one carried.
            pastplayerstanding = playerstanding;
            playerstanding = false;
            ProtoMan playerstand = null;
            for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
            {
                ProtoMan prot = MM25DGame.Instance.Players[i].Robot as ProtoMan;
                if (prot != null)
                {
                    if (prot.NewBody.SupportFinder.HasSupport)
                    {
                        if (prot.NewBody.SupportFinder.SupportData != null)
                        {
                            if (prot.NewBody.SupportFinder.SupportData != null)
                            {
                                if (prot.NewBody.SupportFinder.SupportData.Value.Entity != null)
                                {
                                    if (prot.NewBody.SupportFinder.SupportData.Value.Entity.Equals(_body))
                                    {
                                        playerstanding = true;
                                        playerstand = prot;
                                    }

                                }
                            }
                        }
                    }
                }
            }
            if(playerstanding == false)
            {
                playedSfx = false;
            }
            // A move starts only from idle, so standing on the platform during either leg does not
            // restart it. The sound plays once for each cycle started.
            if(playerstanding == true && rising == false && falling==false)
            {
                falling = true;
                AudioPlayer.PlaySfx("sinking_platform");
                playedSfx = true;
            }

            _body.LocalInertiaTensorInverse = new Matrix3X3();
            if (falling)
            {
                _elapsedTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                //Primaryspeed
                if (_body.Position.Y > endPos.Y)
                {
                    Vector3 prevPos = _body.Position;
                    // Speed grows by 6 per second of frame time. At 16 ms frames it rises by 0.096
                    // per frame and reaches the cap of 9 after 94 frames.
                    if (Speed < MAXSPEEDPRIMARY)
                    {
                        Speed += ACCELERATIONPRIMARY * gameTime.ElapsedGameTime.Milliseconds / 1000;
                    }
                    if (Speed > MAXSPEEDPRIMARY)
                    {
                        Speed = MAXSPEEDPRIMARY;
                    }
                    // The body's Position is set directly rather than through velocity. The
                    // standing player is then shifted by the same step, because subtracting
                    // prevPos minus the new position adds that step.
                    _body.Position = new Vector3(_body.Position.X, _body.Position.Y - Speed, _body.Position.Z);

                    Vector3 move = prevPos - _body.Position;
                    if (playerstand != null)
                    {
                        playerstand.NewBody.Position -= move;
                    }
                    // If the step passes endPos, the body snaps back to it, the player gets the
                    // same correction and the return leg starts with Speed 0. Because rising is
                    // checked right after this block, the climb back begins in this same frame.
                    if (_body.Position.Y <= endPos.Y)
                    {

                        Vector3 bp = _body.Position;
                        _body.Position = endPos;
                        move = bp - _body.Position;
                        if (playerstand != null)
                        {
                            playerstand.NewBody.Position -= move;
                        }


                        _elapsedTime = 0f;
                        falling = false;
                        rising = true;
                        Speed = 0f;
                    }
                }
                else
                {

                    // The body is already at or below endPos, for example with distance 0, so it
                    // snaps there and switches to the return leg at once.
                    Vector3 bp = _body.Position;
                    _body.Position = endPos;
                    Vector3 move = bp - _body.Position;
                    if (playerstand != null)
                    {
                        playerstand.NewBody.Position -= move;
                    }

                    _elapsedTime = 0f;
                    falling = false;
                    rising = true;
                    Speed = 0f;
                }

            }
            if (rising)
            {
                _elapsedTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                // On the return leg Speed grows by 10 per second up to 1 unit per frame. At 16 ms
                // frames the steps are 0.16, 0.32 … 0.96 and then 1, so climbing back 20 units
                // takes about 23 frames.
                if (_body.Position.Y < startPos.Y)
                {
                    Vector3 prevPos = _body.Position;
                    if (Speed < MAXSPEEDBACK)
                    {
                        Speed += ACCELERATIONBACK * gameTime.ElapsedGameTime.Milliseconds / 1000;
                    }
                    if (Speed > MAXSPEEDBACK)
                    {
                        Speed = MAXSPEEDBACK;
                    }
                    _body.Position = new Vector3(_body.Position.X, _body.Position.Y + Speed, _body.Position.Z);

                    Vector3 move = prevPos - _body.Position;
                    if (playerstand != null)
                    {
                        playerstand.NewBody.Position -= move;
                    }
                    // Back at startPos the platform goes idle, and a player still standing on it
                    // starts a new sink on the next frame.
                    if (_body.Position.Y >= startPos.Y)
                    {
                        Vector3 bp = _body.Position;
                        _body.Position = startPos;
                        move = bp - _body.Position;
                        if (playerstand != null)
                        {
                            playerstand.NewBody.Position -= move;
                        }
                        _elapsedTime = 0f;
                        falling = false;
                        rising = false;
                        Speed = 0f;
                    }
                }
                else
                {

                    Vector3 bp = _body.Position;
                    _body.Position = startPos;
                    Vector3 move = bp - _body.Position;
                    if (playerstand != null)
                    {
                        playerstand.NewBody.Position -= move;
                    }
                    _elapsedTime = 0f;
                    falling = false;
                    rising = false;
                    Speed = 0f;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Initialize fixes sinking, so each platform only ever uses one of the two update
            // methods.
            if(sinking == true)
            {
                UpdateSinking(gameTime);
            }
            else
            {
                UpdateRising(gameTime);
            }
            base.Update(gameTime);
        }

        void UpdateRising(GameTime gameTime)
        {
            // This mirrors UpdateSinking with the legs swapped. The outward leg climbs to endPos
            // using the primary values, and the return leg descends to startPos using the Back
            // values.
            pastplayerstanding = playerstanding;
            playerstanding = false;
            ProtoMan playerstand = null;
            for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
            {
                ProtoMan prot = MM25DGame.Instance.Players[i].Robot as ProtoMan;
                if (prot != null)
                {
                    if (prot.NewBody.SupportFinder.HasSupport)
                    {
                        if (prot.NewBody.SupportFinder.SupportData != null)
                        {
                            if (prot.NewBody.SupportFinder.SupportData != null)
                            {
                                if (prot.NewBody.SupportFinder.SupportData.Value.Entity != null)
                                {
                                    if (prot.NewBody.SupportFinder.SupportData.Value.Entity.Equals(_body))
                                    {
                                        playerstanding = true;
                                        // rising still holds last frame's state at this point. So
                                        // the upward push of 100 on the player's
                                        // AditionalLinearSpeed begins on the frame after the climb
                                        // starts, and is set again on every climbing frame the
                                        // player stays on.
                                        if (rising == true)
                                        {
                                            prot.AditionalLinearSpeed = Vector3.Up * 100f;
                                        }
                                        playerstand = prot;
                                    }

                                }
                            }
                        }
                    }
                }
            }
            if (playerstanding == false)
            {
                playedSfx = false;
            }
            if (playerstanding == true && rising == false && falling == false)
            {
                rising = true;
                AudioPlayer.PlaySfx("rising_platform");
                playedSfx = true;
            }

            _body.LocalInertiaTensorInverse = new Matrix3X3();
            // The return leg descends to startPos at up to 1 unit per frame. It runs before the
            // rising block, so a climb that ends below starts descending only on the next frame.
            if (falling)
            {
                if (_body.Position.Y > startPos.Y)
                {
                    Vector3 prevPos = _body.Position;
                    if (Speed < MAXSPEEDBACK)
                    {
                        Speed += ACCELERATIONBACK * gameTime.ElapsedGameTime.Milliseconds / 1000;
                    }
                    if (Speed > MAXSPEEDBACK)
                    {
                        Speed = MAXSPEEDBACK;
                    }
                    _body.Position = new Vector3(_body.Position.X, _body.Position.Y - Speed, _body.Position.Z);

                    Vector3 move = prevPos - _body.Position;
                    if (playerstand != null)
                    {
                        playerstand.NewBody.Position -= move;
                    }

                    if (_body.Position.Y <= startPos.Y)
                    {

                        Vector3 bp = _body.Position;
                        _body.Position = startPos;
                        move = bp - _body.Position;
                        if (playerstand != null)
                        {
                            playerstand.NewBody.Position -= move;
                        }



                        _elapsedTime = 0f;
                        falling = false;
                        rising = false;
                        Speed = 0f;
                    }
                }
                else
                {

                    Vector3 bp = _body.Position;
                    _body.Position = startPos;
                    Vector3 move = bp - _body.Position;
                    if (playerstand != null)
                    {
                        playerstand.NewBody.Position -= move;
                    }


                    _elapsedTime = 0f;
                    falling = false;
                    Speed = 0f;
                    rising = false;
                }

            }
            if (rising)
            {

                if (_body.Position.Y < endPos.Y)
                {
                    Vector3 prevPos = _body.Position;
                    if (Speed < MAXSPEEDPRIMARY)
                    {
                        Speed += ACCELERATIONPRIMARY * gameTime.ElapsedGameTime.Milliseconds / 1000;
                    }
                    if (Speed > MAXSPEEDPRIMARY)
                    {
                        Speed = MAXSPEEDPRIMARY;
                    }
                    _body.Position = new Vector3(_body.Position.X, _body.Position.Y + Speed, _body.Position.Z);

                    Vector3 move = prevPos - _body.Position;
                    if (playerstand != null)
                    {
                        playerstand.NewBody.Position -= move;
                    }

                    // If the body overshoots endPos, it snaps to endPos, the player is corrected
                    // by the same amount and the return leg begins with Speed 0.
                    if (_body.Position.Y >= endPos.Y)
                    {
                        Vector3 bp = _body.Position;
                        _body.Position = endPos;
                        move = bp - _body.Position;
                        if (playerstand != null)
                        {
                            playerstand.NewBody.Position -= move;
                        }

                        _elapsedTime = 0f;
                        falling = true;
                        Speed = 0f;
                        rising = false;
                    }
                }
                else
                {
                    Vector3 bp = _body.Position;
                    _body.Position = endPos;
                    Vector3 move = bp - _body.Position;
                    if (playerstand != null)
                    {
                        playerstand.NewBody.Position -= move;
                    }

                    _elapsedTime = 0f;
                    falling = true;
                    Speed = 0f;
                    rising = false;
                }
            }
        }
            
       
       
        
        /// <summary>
        /// Reset clears falling and the timer but leaves rising and Speed as they are. The body is
        /// made kinematic before being placed back at its original position.
        /// </summary>
        public void Reset()
        {
            _elapsedTime = 0f;
            _body.BecomeKinematic();
            _body.Position = meshObject.OriginalPosition;
            _body.LinearVelocity = Vector3.Zero;
            falling = false;
        }
   }
}
