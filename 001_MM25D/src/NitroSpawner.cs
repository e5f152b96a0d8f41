/*
 * Runs a repeating ten-second cycle that warns with a horn and three lights, then spawns a
 * NitroManBus. Init registers the spawner as a game component, finds the three light meshes among
 * the components by unique name, and stops their animations whose texture name contains
 * texturename. Update advances a millisecond timer only while physics updates are on. One second
 * before the cycle ends it plays the horn once and sets the lights to frame 1; at the cycle end it
 * creates the bus and sets the lights back to frame 0. _totalElapsed and hornPlayed are the state
 * those two steps share.
 */
using System;
using System.Linq;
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
using MM25DContentLibBase;

namespace MM25D
{
    public class NitroSpawner : Robot
    {
        /// <summary>
        /// Cycle length in milliseconds; the warning fires at TARGETTIME - 1000, that is 9000 ms
        /// into each cycle.
        /// </summary>
        const float TARGETTIME = 10000;
        private Stage _s;
        private float _totalElapsed;

        NitroManBus instance;
        /// <summary>
        /// Unique names of the mesh components looked up in Init; Update dereferences the meshes
        /// found there, so Init must run first and all three meshes must already be registered as
        /// components.
        /// </summary>
        string light1 = "truckwarning_00000001";
        string light2 = "truckwarning_00000002";
        string light3 = "truckwarning_00000003";
        /// <summary>
        /// Substring matched against each light animation's TextureName; animations with a null
        /// TextureName are skipped everywhere this filter is used.
        /// </summary>
        string texturename = "nitroman_028";

        SpawnableParametersBase _params;

        public NitroSpawner(Stage s)
        {
            _s = s;
        }

        public NitroSpawner() : base()
        {
            _className = "NitroSpawner";
        }

        MeshObject Mlight1;
        MeshObject Mlight2;
        MeshObject Mlight3;
        public override void Init(SpawnableParametersBase parameters)
        {
            _params = parameters;
            MM25DGame.Instance.Components.Add(this);
            UniqueName = "NitroSpawnerinstance";
            // If several components share one of the names, the last one enumerated wins, since
            // each match overwrites the field.
            foreach (Microsoft.Xna.Framework.IGameComponent i in MM25DGame.Instance.Components)
            {
                MeshObject o = i as MeshObject;
                if (o != null)
                {
                    if (o.UniqueName.Equals(light1)) { Mlight1 = o; }
                    else if (o.UniqueName.Equals(light2)) { Mlight2 = o; }
                    else if (o.UniqueName.Equals(light3)) { Mlight3 = o; }
                }
            }
            // The same texture filter picks which animations are stopped here and which ones
            // Update later sets to frame 1 and frame 0.
            foreach (MeshObjectAnimation anim in Mlight1.Animations)
            {
                if (anim.TextureName != null)
                {
                    if (anim.TextureName.Contains(texturename))
                    {
                        anim.Stop();
                    }
                }
            }
            foreach (MeshObjectAnimation anim in Mlight2.Animations)
            {
                if (anim.TextureName != null)
                {
                    if (anim.TextureName.Contains(texturename))
                    {
                        anim.Stop();
                    }
                }
            }
            foreach (MeshObjectAnimation anim in Mlight3.Animations)
            {
                if (anim.TextureName != null)
                {
                    if (anim.TextureName.Contains(texturename))
                    {
                        anim.Stop();
                    }
                }
            }
        }

        bool hornPlayed;
        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics) return;
            float elapsed;
            // ElapsedGameTime.Milliseconds is the whole-millisecond component of the frame's
            // TimeSpan, so each frame adds an integer; unlike NombrellanSpawner, this timer is not
            // scaled by Globals.speedPlayer.
            elapsed = gameTime.ElapsedGameTime.Milliseconds;
            _totalElapsed += elapsed;
            // With 16 ms frames the timer first reaches 9000 at 9008 ms (563 frames). hornPlayed
            // limits the horn and the frame change to that one frame until the spawn resets it.
            if (this._totalElapsed >= TARGETTIME - 1000)
            {
                if (!hornPlayed)
                {
                    AudioPlayer.PlaySfx("truck_horn");
                    hornPlayed = true;
                    foreach (MeshObjectAnimation anim in Mlight1.Animations)
                    {
                        if (anim.TextureName != null)
                        {
                            if (anim.TextureName.Contains(texturename))
                            {
                                anim.CurrentFrame = 1;
                            }
                        }
                    }
                    foreach (MeshObjectAnimation anim in Mlight2.Animations)
                    {
                        if (anim.TextureName != null)
                        {
                            if (anim.TextureName.Contains(texturename))
                            {
                               anim.CurrentFrame = 1;
                            }
                        }
                    }
                    foreach (MeshObjectAnimation anim in Mlight3.Animations)
                    {
                        if (anim.TextureName != null)
                        {
                            if (anim.TextureName.Contains(texturename))
                            {
                                anim.CurrentFrame = 1;
                            }
                        }
                    }
                }
            }
            // This check is independent of the warning, so a single frame that crosses both 9000
            // and 10000 plays the horn and spawns the bus together.
            if (_totalElapsed >= TARGETTIME)
            {
                // Subtracting instead of zeroing carries the overshoot into the next cycle, e.g.
                // 10012 becomes 12, so the period stays ten seconds on average.
                _totalElapsed -= TARGETTIME;
                hornPlayed = false;
                SpawnableParameters_Default parameters = new SpawnableParameters_Default();
                parameters.ClassName = "NitroManBus";
                parameters.inverted = false;
                parameters.XAxisBounded = _params.XAxisBounded;
                parameters.UniqueName = "nitromanbus";
                // The Y value works out to 12.5. Position, class and unique name are fixed; only
                // XAxisBounded comes from the spawner's own parameters.
                parameters.Position = new Vector3(215f, -12.5f + 25f, 0);
                // Each cycle replaces the reference with a new bus; the previous bus is not
                // touched here.
                instance = new NitroManBus();
                instance.Init(parameters);

                // Setting the lights back to frame 0 ends the warning that started at 9000 ms.
                foreach (MeshObjectAnimation anim in Mlight1.Animations)
                {
                    if (anim.TextureName != null)
                    {
                        if (anim.TextureName.Contains(texturename))
                        {
                            anim.CurrentFrame = 0;
                        }
                    }
                }
                foreach (MeshObjectAnimation anim in Mlight2.Animations)
                {
                    if (anim.TextureName != null)
                    {
                        if (anim.TextureName.Contains(texturename))
                        {
                            anim.CurrentFrame = 0;
                        }
                    }
                }
                foreach (MeshObjectAnimation anim in Mlight3.Animations)
                {
                    if (anim.TextureName != null)
                    {
                        if (anim.TextureName.Contains(texturename))
                        {
                            anim.CurrentFrame = 0;
                        }
                    }
                }

            }
        }
    }
}
