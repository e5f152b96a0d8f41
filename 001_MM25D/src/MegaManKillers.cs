/*
 * Runs a three-stage boss sequence around three glass capsule meshes in the scene. The constructor
 * finds the meshes by name, shows them with their animations stopped, and registers the component.
 * Each Update then steps the public _state through a chain of separate if-blocks, not else-ifs, so
 * one frame can pass through several states, such as ENKERWAIT into PUNKHP. Each boss stage waits
 * 2000 ms in a WAIT state and gives the last player in Players a new boss robot with 28 energy. It
 * then waits until the energy overlay reports full health, spawns the boss near its capsule with
 * an AI control, and hides the capsule. The single elapsed timer serves both wait states and is
 * zeroed whenever a wait ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MM25DContentLibBase;
using BEPUphysics.Entities;
using BEPUphysics.Constraints.TwoEntity.Joints;
using static MM25D.CollisionDefinitions;
using MM25D;


namespace MM25D
{
    public class MegaManKillers : GameComponent, IActivatable
    {
        /// <summary>
        /// Capsule meshes, found in the constructor by substring match on UniqueName. Each stays
        /// null if no component name contains its key, and a later match replaces an earlier one.
        /// </summary>
        public MeshObject enker;
        public MeshObject ballade;
        public MeshObject punk;

        /// <summary>
        /// The scan covers only components registered before this constructor runs, so capsule
        /// meshes created afterwards are not found.
        /// </summary>
        public MegaManKillers()
            : base(MM25DGame.Instance)
        {
            foreach (GameComponent component in MM25DGame.Instance.Components)
            {
                MeshObject meshObj = component as MeshObject;
                if (meshObj != null)
                {
                    // The else-if chain gives each mesh to at most one field, checking the enker
                    // key first.
                    if (meshObj.UniqueName.Contains("glass_enker"))
                    {
                        enker = meshObj;
                    }
                    else if (meshObj.UniqueName.Contains("glass_ballade"))
                    {
                        ballade = meshObj;
                    }
                    else if (meshObj.UniqueName.Contains("glass_punk"))
                    {
                        punk = meshObj;
                    }
                }
            }

            // Each capsule that was found is made visible and its animations are halted at frame
            // 0, so the sequence starts from a still capsule.
            if (enker != null)
            {
                enker.ShouldBeVisible = true;

                foreach (MeshObjectAnimation animation in enker.Animations)
                {
                    animation.Stop();
                    animation.CurrentFrame = 0;
                }
            }
            if (ballade != null)
            {
                ballade.ShouldBeVisible = true;

                foreach (MeshObjectAnimation animation in ballade.Animations)
                {
                    animation.Stop();
                    animation.CurrentFrame = 0;
                }
            }
            if (punk != null)
            {
                punk.ShouldBeVisible = true;

                foreach (MeshObjectAnimation animation in punk.Animations)
                {
                    animation.Stop();
                    animation.CurrentFrame = 0;
                }
            }

            // Joining the game's component list is what makes Update run each frame; Remove takes
            // it out again.
            MM25DGame.Instance.Components.Add(this);
        }

        public string UniqueName { get { return "Killers"; } }
        public void DoActivate(object sender)
        {
        }

        public void DoDeactivate(object sender)
        {
        }

        public void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
        }

        /// <summary>
        /// Live boss robots. _punk and _ballade are created in the wait states, while _enker is
        /// never assigned in this class and is only checked for null or removal.
        /// </summary>
        public Enker _enker;
        public Ballade _ballade;
        public Punk _punk;

        /// <summary>
        /// The default value is WAITING, the first member. Update branches on WAITING, ENKER,
        /// ENKERWAIT, PUNKHP, PUNK, PUNKWAIT and BALLADEHP; BALLADEHP moves on to BALLADE, which
        /// has no branch of its own.
        /// </summary>
        public enum State { WAITING, ENKER, ENKERWAIT, BALLADEHP, BALLADE, BALLADEWAIT, PUNKHP, PUNK, PUNKWAIT }
        public State _state;

        /// <summary>
        /// Milliseconds accumulated during ENKERWAIT or PUNKWAIT.
        /// </summary>
        private float elapsed;
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // While waiting, all three capsules are held at frame 0 on every frame and nothing
            // else in Update runs.
            if (_state == State.WAITING)
            {
                foreach (MeshObjectAnimation animation in enker.Animations)
                {
                    animation.Stop();
                    animation.CurrentFrame = 0;
                }
                foreach (MeshObjectAnimation animation in punk.Animations)
                {
                    animation.Stop();
                    animation.CurrentFrame = 0;
                }
                foreach (MeshObjectAnimation animation in ballade.Animations)
                {
                    animation.Stop();
                    animation.CurrentFrame = 0;
                }
                return;
            }

            //Check if you have killed enker
            if (_enker == null || (_enker.IsRemoved() && _state == State.ENKER))
            {
                //Stop enker animation
                foreach (MeshObjectAnimation animation in enker.Animations)
                {
                    // This block runs when no _enker is set, in any state but WAITING, or when the
                    // set one has been removed during ENKER. The enker capsule is rewound and the
                    // punk capsule's animation is started.
                    animation.Stop();
                    animation.CurrentFrame = 0;
                }

                //Start punk animation
                foreach (MeshObjectAnimation animation in punk.Animations)
                {
                    // Play is called first and the frame is then reset, so the animation runs from
                    // frame 0.
                    animation.Play();
                    animation.CurrentFrame = 0;
                }

                //Change state to killed
                _state = State.ENKERWAIT;
            }

            if (_state == State.ENKERWAIT)
            {
                // Uses the millisecond component of the frame time. At about 16 ms per frame, the
                // 2000 ms threshold is crossed after roughly 125 frames.
                elapsed += gameTime.ElapsedGameTime.Milliseconds;

                //Effect ended spawn punk
                if (elapsed >= 2 * 1000)
                {
                    elapsed = 0;

                    _state = State.PUNKHP;

                    // The boss is attached to the last entry in Players. Its name selects the boss
                    // energy bar frame, and both the bar and Life start at 28.
                    Player player = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1];
                    player.RobotName = "Punk";
                    _punk = new Punk();
                    player.Robot = _punk;

                    player._overlayEnergyDisplay.ChangeBossEnergyBarFrame(player.RobotName);
                    player._overlayEnergyDisplay.SetEnergyHealth(28);

                    _punk.Life = 28;
                }
            }

            if (_state == State.PUNKHP)
            {
                Player player = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1];
                // The spawn waits until the overlay reports full health. Because this block
                // follows ENKERWAIT, the check already runs in the same frame the wait ends.
                if (player._overlayEnergyDisplay.FullHealth())
                {
                    _state = State.PUNK;
                    SpawnableParameters_Player parameters = new SpawnableParameters_Player();
                    parameters.ClassName = "Punk";
                    // The spawn point is the capsule's original position lowered by 9, with Z
                    // forced to 0. For example, a capsule at (100, 50, 12) gives (100, 41, 0).
                    parameters.Position = punk.OriginalPosition + new Vector3(0, -9, 0);
                    parameters.Position = new Vector3(parameters.Position.X, parameters.Position.Y, 0);

                    PunkAIControl _control = new PunkAIControl();
                    _control.Boss = _punk;

                    // The player's Control is replaced by an AI control bound to _punk before the
                    // boss is initialised.
                    player.Control = _control;

                    // After Init, an explosion is placed 10 units above the capsule body, the
                    // capsule mesh is hidden, and the boss starts in the Jump state.
                    _punk.Init(parameters);
                    new ExplosionEffect(punk.Body.Position + Vector3.Up * 10, ExplosionEffect.ExplosionType.ExplosionA, _punk.GetOrientation(), 0);
                    AudioPlayer.PlaySfx("explosion_a");
                    punk.ShouldBeVisible = false;
                    _punk.State = EnemyStates.Jump;
                }
            }

            if (_state == State.PUNK)
            {
                // The punk stage ends once _punk is missing or removed. The enker and punk
                // capsules are rewound and the ballade capsule's animation starts.
                if (_punk == null || _punk.IsRemoved())
                {
                    //Stop enker animation
                    foreach (MeshObjectAnimation animation in enker.Animations)
                    {
                        animation.Stop();
                        animation.CurrentFrame = 0;
                    }

                    //Start ballade animation
                    foreach (MeshObjectAnimation animation in ballade.Animations)
                    {
                        animation.Play();
                        animation.CurrentFrame = 0;
                    }

                    foreach (MeshObjectAnimation animation in punk.Animations)
                    {
                        animation.Stop();
                        animation.CurrentFrame = 0;
                    }

                    _state = State.PUNKWAIT;
                }
            }

            // Same 2000 ms wait as ENKERWAIT. elapsed starts from 0 again because it was zeroed
            // when ENKERWAIT ended.
            if (_state == State.PUNKWAIT)
            {
                elapsed += gameTime.ElapsedGameTime.Milliseconds;

                //Effect ended spawn ballade
                if (elapsed >= 2 * 1000)
                {
                    elapsed = 0;

                    _state = State.BALLADEHP;

                    // Same hand-over as for Punk, using the Ballade robot, its name and 28 energy.
                    Player player = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1];
                    player.RobotName = "Ballade";
                    _ballade = new Ballade();
                    player.Robot = _ballade;
                    
                    player._overlayEnergyDisplay.ChangeBossEnergyBarFrame(player.RobotName);
                    player._overlayEnergyDisplay.SetEnergyHealth(28);
                    
                    _ballade.Life = 28;
                }
            }

            if (_state == State.BALLADEHP)
            {
                Player player = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1];
                if (player._overlayEnergyDisplay.FullHealth())
                {
                    _state = State.BALLADE;
                    SpawnableParameters_Player parameters = new SpawnableParameters_Player();
                    parameters.ClassName = "Ballade";
                    // Ballade's spawn point is offset by -7 in X and -6 in Y from its capsule,
                    // again with Z forced to 0.
                    parameters.Position = ballade.OriginalPosition + new Vector3(-7, -6, 0);
                    parameters.Position = new Vector3(parameters.Position.X, parameters.Position.Y, 0);
                    
                    BalladeAIControl _control = new BalladeAIControl();
                    _control.Boss = _ballade;
                    
                    player.Control = _control;
                    
                    _ballade.Init(parameters);
                    new ExplosionEffect(ballade.Body.Position + Vector3.Up * 10, ExplosionEffect.ExplosionType.ExplosionA, _ballade.GetOrientation(), 0);
                    AudioPlayer.PlaySfx("explosion_a");
                    ballade.ShouldBeVisible = false;
                    _ballade.State = EnemyStates.Jump;
                }
            }
        }

        /// <summary>
        /// Restarts the enker capsule's animations from frame 0. Update itself never calls this
        /// method.
        /// </summary>
        public void FlashEnkerCapsule() 
        {
            foreach (MeshObjectAnimation animation in enker.Animations)
            {
                animation.Play();
                animation.CurrentFrame = 0;
            }
        }
    }
}
