/*
 * Moves a lift mesh up toward a target height once a door-light puzzle is solved and the players
 * are riding it, and lowers it back to its start otherwise. Update passes elapsed milliseconds to
 * HandleMotion. HandleMotion finds named scene meshes and triggers, holds door lights at rest
 * while their wire animations are paused, and decides from light frames and player support whether
 * the lift climbs this frame. It then blinks a frame of the lift's third animation and sets the
 * physics body's velocity. Init must run before the first Update, because HandleMotion reads the
 * parameters, body and light-door array that Init sets up. On reaching the top, the body is
 * snapped into place, the floor collider is added, three triggers are enabled and Deactivate stops
 * further handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MM25DContentLibBase;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.CollisionTests;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework.Audio;
using BEPUphysics.Collidables.MobileCollidables;

namespace MM25D
{
    public class DynamicMeshObjectController_WahweeElevator : DynamicMeshObjectControllerBase
    {
        /// <summary>
        /// Physics body of the controlled mesh; HandleMotion reads and writes its Position and
        /// LinearVelocity directly every frame.
        /// </summary>
        private Entity _body;
        private DynamicMeshObject din;
        /// <summary>
        /// Init fills this with an as-cast, so Init must receive a
        /// DynamicMeshControllerParameters_ConstMove, or later reads of Delay, Speed, Direction,
        /// FinalPos and Trigger fail.
        /// </summary>
        private DynamicMeshControllerParameters_ConstMove _param;
        /// <summary>
        /// Seconds counted while climbing; upward motion starts only once this reaches
        /// _param.Delay, and it stops growing once it passes Delay.
        /// </summary>
        private float _elapsed;
        /// <summary>
        /// True when the lift should climb this frame. HandleMotion clears it and rebuilds it every
        /// frame, so the previous frame's value only decides whether _elapsed grows.
        /// </summary>
        private bool _updating = false;
        private MeshObject blocka1;
        private MeshObject blocka2;
        private MeshObject blocka3;
        private MeshObject blocka4;
        private MeshObject blockFloor;
        /// <summary>
        /// Looping movement sound, created on the first climb and paused rather than stopped, so
        /// later climbs resume the same instance with Play.
        /// </summary>
        private SoundEffectInstance up;
        /// <summary>
        /// Wire meshes grouped by the letter in their name; groups A to F pair with _lightDoors
        /// indexes 0 to 5.
        /// </summary>
        private List<MeshObject> _wahweeWiresA;
        private List<MeshObject> _wahweeWiresB;
        private List<MeshObject> _wahweeWiresC;
        private List<MeshObject> _wahweeWiresD;
        private List<MeshObject> _wahweeWiresE;
        private List<MeshObject> _wahweeWiresF;
        private List<MeshObject> _wahweeDoors;
        /// <summary>
        /// Found by exact name; these triggers are disabled during the scene scan and enabled again
        /// only when the lift reaches the top.
        /// </summary>
        private TriggerObject _trigger99;
        private TriggerObject _trigger95;
        private TriggerObject _trigger97;
        /// <summary>
        /// Indexes 0 to 5 hold doorlight_a_01, a_02, b_01, b_02, c_01 and c_02; every slot must be
        /// filled before the all-pressed loop walks the array.
        /// </summary>
        private MeshObject[] _lightDoors;
        private bool foundWires = false;
        /// <summary>
        /// When true, animation 2 toggles its frame every 200 ms; playingAnimP2 picks frame 3
        /// instead of 2 as the alternate frame.
        /// </summary>
        private bool playingAnimReady;
        private bool playingAnimP2;
        /// <summary>
        /// Milliseconds since the last blink toggle; any amount above 200 carries over to the next
        /// toggle.
        /// </summary>
        private float _elapsedAnim;
        /// <summary>
        /// Master switch cleared by Deactivate; from then on HandleMotion returns at once, so the
        /// lift stays where it is.
        /// </summary>
        bool UPDATE = true;

        public override void Activate()
        {
            // Starting with _updating true lets _elapsed begin counting toward Delay on the next
            // frame.
            _updating = true;
            MM25DGame.Instance.Camera.Mode = CameraMode.CINEMATIC_FOLLOW_MESH;
        }

        public override void Deactivate()
        {
            // Restores the player-following camera and disposes the loop sound if one was created;
            // clearing UPDATE ends all later motion handling.
            MM25DGame.Instance.Camera.Mode = CameraMode.CINEMATIC_FOLLOW_PLAYER_FIXEDHEIGHT;
            if (up != null)
            {
                up.Dispose();
            }
            _updating = false;
            UPDATE = false;
        }

        public override void Update(GameTime gt)
        {
            base.Update(gt);
            // ElapsedGameTime.Milliseconds is the millisecond part of the frame time as an int;
            // HandleMotion converts it to seconds.
            HandleMotion(gt.ElapsedGameTime.Milliseconds);
        }

        public override void Init(DynamicMeshControllerParametersBase param, DynamicMeshObject din)
        {
            this.din = din;

            // Pausing every animation means frames are set by hand rather than played; animation 2
            // is used as the indicator, so the mesh needs at least three animations.
            foreach (MeshObjectAnimation anim in din.Animations)
                anim.CurrentState = MeshObjectAnimation.State.Paused;

            _body = din.Body;
            _param = param as DynamicMeshControllerParameters_ConstMove;

            // Frame 0 is the same frame shown whenever the puzzle is unsolved.
            din.Animations[2].CurrentFrame = 0;

            // Direction is normalized because it scales both positions into the axis values
            // compared later, and it scales the climb speed; a direction of (0, 5, 0) becomes (0,
            // 1, 0).
            _param.Direction.Normalize();

            _lightDoors = new MeshObject[6];
        }

        public DynamicMeshObjectController_WahweeElevator()
        {
        }

        /// <summary>
        /// Order matters: the puzzle and rider checks rebuild _updating before the top-zone
        /// override, and only then do the animation choice and the motion branches read it.
        /// </summary>
        private void HandleMotion(float dt)
        {
            // dt arrives in milliseconds and is seconds from here on; the blink timer scales it
            // back by 1000.
            dt /= 1000f;

            if (!UPDATE)
            {
                return;
            }

            // The lists are recreated before each scan, so scanning again never adds the same mesh
            // twice.
            if (!foundWires)
            {
                _wahweeWiresA = new List<MeshObject>();
                _wahweeWiresB = new List<MeshObject>();
                _wahweeWiresC = new List<MeshObject>();
                _wahweeWiresD = new List<MeshObject>();
                _wahweeWiresE = new List<MeshObject>();
                _wahweeWiresF = new List<MeshObject>();
                _wahweeDoors = new List<MeshObject>();

                // Triggers and the blocks, floor and six lights match by exact name; wire groups
                // match by substring, so a mesh whose name holds several markers lands in several
                // lists.
                foreach (IGameComponent comp in MM25DGame.Instance.Components)
                {
                    TriggerObject trigger = comp as TriggerObject;
                    if (trigger != null)
                    {
                        if (trigger.UniqueName.Equals("Trigger99"))
                        {
                            _trigger99 = trigger;
                            _trigger99.Enabled = false;
                        }
                        if (trigger.UniqueName.Equals("Trigger97"))
                        {
                            _trigger97 = trigger;
                            _trigger97.Enabled = false;
                        }
                        if (trigger.UniqueName.Equals("Trigger95"))
                        {
                            _trigger95 = trigger;
                            _trigger95.Enabled = false;
                        }
                        continue;
                    }
                    MeshObject mo = comp as MeshObject;
                    if (mo != null)
                    {
                        if (mo.UniqueName.Equals("block_a_0305596"))
                        {
                            blocka1 = mo;
                        }
                        if (mo.UniqueName.Equals("block_a_0505208"))
                        {
                            blocka2 = mo;
                        }
                        if (mo.UniqueName.Equals("block_a_00705209"))
                        {
                            blocka3 = mo;
                        }
                        if (mo.UniqueName.Equals("block_a_3005202"))
                        {
                            blocka4 = mo;
                        }
                        if (mo.UniqueName.Equals("bossroomfloor_000001"))
                        {
                            blockFloor = mo;
                            // The floor collider stays out of the simulation while the lift
                            // travels and is added back only on arrival.
                            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(blockFloor.Body))
                            {
                                MM25DGame.Instance.PhysicsSystem.Remove(blockFloor.Body);
                            }
                        }
                        if (mo.UniqueName.Equals("doorlight_a_01"))
                        {
                            _lightDoors[0] = mo;
                        }
                        if (mo.UniqueName.Equals("doorlight_a_02"))
                        {
                            _lightDoors[1] = mo;
                        }
                        if (mo.UniqueName.Equals("doorlight_b_01"))
                        {
                            _lightDoors[2] = mo;
                        }
                        if (mo.UniqueName.Equals("doorlight_b_02"))
                        {
                            _lightDoors[3] = mo;
                        }
                        if (mo.UniqueName.Equals("doorlight_c_01"))
                        {
                            _lightDoors[4] = mo;
                        }
                        if (mo.UniqueName.Equals("doorlight_c_02"))
                        {
                            _lightDoors[5] = mo;
                        }
                        if (mo.UniqueName.Contains("wire_a"))
                        {
                            _wahweeWiresA.Add(mo);
                        }
                        if (mo.UniqueName.Contains("wire_b"))
                        {
                            _wahweeWiresB.Add(mo);
                        }
                        if (mo.UniqueName.Contains("wire_c"))
                        {
                            _wahweeWiresC.Add(mo);
                        }
                        if (mo.UniqueName.Contains("wire_d"))
                        {
                            _wahweeWiresD.Add(mo);
                        }
                        if (mo.UniqueName.Contains("wire_e"))
                        {
                            _wahweeWiresE.Add(mo);
                        }
                        if (mo.UniqueName.Contains("wire_f"))
                        {
                            _wahweeWiresF.Add(mo);
                        }
                        if (mo.UniqueName.Contains("doorlight"))
                        {
                            _wahweeDoors.Add(mo);
                        }

                    }
                }
            }
            // The four block bodies are taken out of physics every frame, so they stay out while
            // the lift runs; all four meshes must have been found, or the Body access fails.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(blocka1.Body))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(blocka1.Body);
            }
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(blocka2.Body))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(blocka2.Body);
            }
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(blocka3.Body))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(blocka3.Body);
            }
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(blocka4.Body))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(blocka4.Body);
            }

            // While any valid animation of a wire in a group is paused, the matching door light's
            // animations are held paused at frame 0. Group A breaks out of the animation loop
            // after the first match; the other groups keep looping, which only repeats the same
            // reset.
            foreach (MeshObject mo in _wahweeWiresA)
            {
                foreach (MeshObjectAnimation ani in mo.Animations)
                {
                    if (ani.Invalid == false)
                    {
                        if (ani.CurrentState == MeshObjectAnimation.State.Paused)
                        {
                            foreach (MeshObjectAnimation ani2 in _lightDoors[0].Animations)
                            {
                                ani2.CurrentFrame = 0;
                                ani2.CurrentState = MeshObjectAnimation.State.Paused;
                            }
                            break;
                        }
                    }

                }
            }
            foreach (MeshObject mo in _wahweeWiresB)
            {
                foreach (MeshObjectAnimation ani in mo.Animations)
                {
                    if (ani.Invalid == false)
                    {
                        if (ani.CurrentState == MeshObjectAnimation.State.Paused)
                        {
                            foreach (MeshObjectAnimation ani2 in _lightDoors[1].Animations)
                            {
                                ani2.CurrentFrame = 0;
                                ani2.CurrentState = MeshObjectAnimation.State.Paused;
                            }
                        }
                    }

                }
            }
            foreach (MeshObject mo in _wahweeWiresC)
            {
                foreach (MeshObjectAnimation ani in mo.Animations)
                {
                    if (ani.Invalid == false)
                    {
                        if (ani.CurrentState == MeshObjectAnimation.State.Paused)
                        {
                            foreach (MeshObjectAnimation ani2 in _lightDoors[2].Animations)
                            {
                                ani2.CurrentFrame = 0;
                                ani2.CurrentState = MeshObjectAnimation.State.Paused;
                            }
                        }
                    }

                }
            }
            foreach (MeshObject mo in _wahweeWiresD)
            {
                foreach (MeshObjectAnimation ani in mo.Animations)
                {
                    if (ani.Invalid == false)
                    {
                        if (ani.CurrentState == MeshObjectAnimation.State.Paused)
                        {
                            foreach (MeshObjectAnimation ani2 in _lightDoors[3].Animations)
                            {
                                ani2.CurrentFrame = 0;
                                ani2.CurrentState = MeshObjectAnimation.State.Paused;
                            }
                        }
                    }

                }
            }
            foreach (MeshObject mo in _wahweeWiresE)
            {
                foreach (MeshObjectAnimation ani in mo.Animations)
                {
                    if (ani.Invalid == false)
                    {
                        if (ani.CurrentState == MeshObjectAnimation.State.Paused)
                        {
                            foreach (MeshObjectAnimation ani2 in _lightDoors[4].Animations)
                            {
                                ani2.CurrentFrame = 0;
                                ani2.CurrentState = MeshObjectAnimation.State.Paused;
                            }
                        }
                    }

                }
            }
            foreach (MeshObject mo in _wahweeWiresF)
            {
                foreach (MeshObjectAnimation ani in mo.Animations)
                {
                    if (ani.Invalid == false)
                    {
                        if (ani.CurrentState == MeshObjectAnimation.State.Paused)
                        {
                            foreach (MeshObjectAnimation ani2 in _lightDoors[5].Animations)
                            {
                                ani2.CurrentFrame = 0;
                                ani2.CurrentState = MeshObjectAnimation.State.Paused;
                            }
                        }
                    }

                }
            }

            // At this point _updating still holds the previous frame's verdict, or the value
            // Activate set.
            if (_updating == true)
            {
                if (_elapsed <= _param.Delay)
                {
                    _elapsed += dt;
                }
            }

            // This compares raw Y against FinalPos.Y, not the direction-scaled values used further
            // down.
            if ((MM25DGame.Instance.Camera.Mode == CameraMode.CINEMATIC_FOLLOW_MESH) && (_body.Position.Y < _param.FinalPos.Y))
            {
                MM25DGame.Instance.Camera.UpdateMeshPosition(_body.Position, MM25DGame.Instance.gt);
                MM25DGame.Instance.Camera.UpdateView();
            }
            _updating = false;
            // The puzzle counts as solved when no valid animation of any door light sits on frame
            // 1, so frames 0 and 2 both pass; any light on frame 1 also cancels blinking.
            bool allTilesArePressed = true;

            foreach (MeshObject dm in _lightDoors)
            {
                foreach (MeshObjectAnimation ani in dm.Animations)
                {
                    if (ani.Invalid == false)
                    {
                        if (ani.CurrentFrame == 1)
                        {
                            allTilesArePressed = false;
                            playingAnimReady = false;
                        }
                    }
                }
            }
            if (allTilesArePressed == true)
            {
                if (playingAnimReady == false)
                {
                    playingAnimReady = true;
                }
            }
            bool P2HereObserving = false;

            // Climbing needs every player standing on the mesh named wily3_elevator. A player who
            // is airborne, on static ground or on another dynamic mesh clears _updating.
            // P2HereObserving becomes true if at least one player is on it. Each player's Robot
            // must be a ProtoMan.
            if (allTilesArePressed == true)
            {
                _updating = true;



                foreach (Player p in MM25DGame.Instance.Players)
                {
                    ProtoMan proto = p.Robot as ProtoMan;

                    if (proto.NewBody.IsSupported)
                    {
                        if (proto.NewBody.SupportFinder.SupportData.HasValue)
                        {
                            if (proto.NewBody.SupportFinder.SupportData.Value.Entity != null)
                            {
                                if ((proto.NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Owner is DynamicMeshObject)
                                {
                                    if ((((proto.NewBody.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Owner) as DynamicMeshObject).UniqueName != "wily3_elevator")
                                    {
                                        _updating = false;
                                    }
                                    else
                                    {
                                        P2HereObserving = true;
                                    }
                                    // Skips the clear below, so a player on a dynamic mesh is
                                    // judged only by the name check above.
                                    continue;
                                }
                            }
                        }
                    }
                    _updating = false;
                }


            }
            // The component-wise product keeps only the motion axis: with Direction (0,1,0), a
            // position of (3,250,0) gives (0,250,0), and a FinalPos of (3,500,0) gives (0,500,0).
            Vector3 actualDirection = _body.Position * _param.Direction;
            Vector3 finalDirection = _param.FinalPos * _param.Direction;

            // In the last 100 units below the target, the lift keeps climbing whatever the players
            // do; with finalDirection.Y at 500, this starts at Y 400.
            if (_body.Position.Y >= finalDirection.Y - 100)
            {
                _updating = true;
            }

            // In single player, a climbing lift shows a steady frame 1 and a halted lift blinks
            // between frames 1 and 2. In multiplayer, a halted lift with someone aboard keeps
            // playingAnimReady as set above and uses frame 3 as the alternate frame. A halted lift
            // with nobody aboard blinks between 1 and 2, and a climbing lift acts as in single
            // player.
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
            {
                if (_updating == true)
                {
                    playingAnimReady = false;
                    din.Animations[2].CurrentFrame = 1;
                }
                else
                {
                    playingAnimReady = true;
                }
            }
            else if ((MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER) && (P2HereObserving == true) && (_updating == false))
            {
                playingAnimP2 = true;
            }
            else if ((MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER) && (_updating == false))
            {
                playingAnimP2 = false;
                playingAnimReady = true;
            }
            else if ((MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER) && (_updating == true))
            {
                playingAnimP2 = false;
                playingAnimReady = false;
                din.Animations[2].CurrentFrame = 1;
            }

            if (playingAnimReady == true)
            {
                // At about 16 ms per frame, the 13th frame reaches 208 ms, flips the frame and
                // leaves 8 ms toward the next flip.
                _elapsedAnim += dt * 1000;
                if (_elapsedAnim >= 200)
                {
                    if (playingAnimP2 == false)
                    {
                        if (din.Animations[2].CurrentFrame == 1)
                        {
                            din.Animations[2].CurrentFrame = 2;
                        }
                        else
                        {
                            din.Animations[2].CurrentFrame = 1;
                        }
                    }
                    else
                    {
                        if (din.Animations[2].CurrentFrame == 1)
                        {
                            din.Animations[2].CurrentFrame = 3;
                        }
                        else
                        {
                            din.Animations[2].CurrentFrame = 1;
                        }
                    }
                    _elapsedAnim -= 200;
                }
            }


            if (allTilesArePressed == false)
            {
                // An unsolved puzzle overrides any blink and shows frame 0.
                din.Animations[2].CurrentFrame = 0;
            }

            // This is the arrival zone: within 10 units of the target and still moving. Velocity
            // is damped by 1% per frame, and the method returns at the end of this block, so the
            // descent and climb code below never runs here.
            if ((actualDirection.Y >= finalDirection.Y - 10) && (_body.LinearVelocity != Vector3.Zero))//if reaches final destination, release the movement
            {
                _body.LinearVelocity *= 0.99f;
                // Everything below, including the snap at the top, runs only when _param.Trigger
                // names a target; each frame in the zone activates every IActivatable with that
                // name again.
                if (!(_param.Trigger == null || _param.Trigger.Equals("")))
                {
                    foreach (IGameComponent comp in MM25DGame.Instance.Components)
                    {
                        if (comp is IActivatable)
                        {
                            IActivatable activatable = comp as IActivatable;
                            if (activatable.UniqueName.Equals(_param.Trigger))
                            {
                                activatable.DoActivate(this);
                            }
                        }
                    }

                    // If damping has brought upward speed under 1 before the top, a creep of 1
                    // unit per second upward takes over and the loop sound resumes.
                    if (_body.LinearVelocity.Y < 1 && actualDirection.Y < finalDirection.Y)
                    {
                        _body.LinearVelocity = Vector3.Up * 1f;
                        if (up == null)
                        {
                            up = AudioPlayer.PlayLoopedSfx("sfx_wily_elevator_move");
                        }

                        if (up.State == SoundState.Paused)
                        {
                            up.Play();
                        }
                    }

                    // At or past the target, vertical velocity is zeroed and Y is snapped to
                    // finalDirection.Y. The blocks are then removed, the floor is added and the
                    // triggers are enabled, and Deactivate stops all further handling.
                    if (actualDirection.Y >= finalDirection.Y)
                    {
                        _body.LinearVelocity *= new Vector3(1, 0, 1);
                        if (up != null)
                        {
                            if (up.State == SoundState.Playing)
                            {
                                up.Pause();
                                AudioPlayer.PlaySfx("wily_elevator_stop");
                            }
                        }

                        _body.Position = new Vector3(_body.Position.X, finalDirection.Y, _body.Position.Z);
                        if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(blocka1.Body))
                        {
                            MM25DGame.Instance.PhysicsSystem.Remove(blocka1.Body);
                        }
                        if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(blocka2.Body))
                        {
                            MM25DGame.Instance.PhysicsSystem.Remove(blocka2.Body);
                        }
                        if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(blocka4.Body))
                        {
                            MM25DGame.Instance.PhysicsSystem.Remove(blocka4.Body);
                        }
                        if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(blocka3.Body))
                        {
                            MM25DGame.Instance.PhysicsSystem.Remove(blocka3.Body);
                        }
                        if (!MM25DGame.Instance.PhysicsSystem.Entities.Contains(blockFloor.Body))
                        {
                            MM25DGame.Instance.PhysicsSystem.Add(blockFloor.Body);
                        }
                        _trigger99.ActivateTarget();
                        _trigger99.Enabled = true;
                        _trigger97.Enabled = true;
                        _trigger95.Enabled = true;
                        Deactivate();
                        MM25DGame.Instance.Camera.Mode = CameraMode.CINEMATIC_FOLLOW_PLAYER_FIXEDHEIGHT;
                        return;
                    }
                }
                return;
            }

            if (_updating == false)
            {
                // When not climbing, the lift sinks at _param.Speed until its axis value reaches
                // the raw OriginalPosition.Y; it is then stopped and placed exactly at
                // OriginalPosition.
                if (actualDirection.Y > (din.OriginalPosition.Y))
                {
                    _body.LinearVelocity = Vector3.Down * _param.Speed;
                }
                if (actualDirection.Y <= (din.OriginalPosition.Y))
                {
                    _body.LinearVelocity = Vector3.Zero;
                    _body.Position = din.OriginalPosition;

                    if (up != null)
                    {
                        if (up.State == SoundState.Playing)
                        {
                            up.Pause();
                            AudioPlayer.PlaySfx("wily_elevator_stop");
                        }
                    }
                }
            }

            //only move if delay has expired 'static'
            if (_elapsed >= _param.Delay && actualDirection.Y < finalDirection.Y - 10 && (_updating == true))
            {
                // Climbing needs the delay to have passed, _updating set and the lift more than 10
                // units below the target, since the last 10 units belong to the arrival zone.
                // Climb speed is Direction.Y times Speed times Globals.speedPlayer, while descent
                // uses Speed alone; X and Z velocity decay by 1% per frame.
                _body.LinearVelocity = new Vector3(_body.LinearVelocity.X * 0.99f, _param.Direction.Y * _param.Speed * Globals.speedPlayer, _body.LinearVelocity.Z * 0.99f);


                if (up == null)
                {
                    up = AudioPlayer.PlayLoopedSfx("wily_elevator_move");
                }

                if (up.State == SoundState.Paused)
                {
                    up.Play();
                }
            }
        }

        public override void Remove()
        {
            // Deactivating first restores the camera and disposes the loop sound before the
            // controller leaves the component list.
            Deactivate();
            MM25DGame.Instance.Components.Remove(this);
        }
    }
}
