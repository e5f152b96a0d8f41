/*
 * Spawns Nombrellan enemies one at a time at a fixed position, using the interval and direction
 * from SpawnableParameters_Nombrellan. Update accumulates speed-scaled time while physics updates
 * run. Once the interval has passed and no live umbrella remains, it creates one and gives it the
 * configured direction.
 */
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
    public class NombrellanSpawner : Robot
    {
        float TARGETTIME;
        private Stage _s;
        private float _totalElapsed;

        Nombrellan instance;

        SpawnableParameters_Nombrellan _params;

        public NombrellanSpawner(Stage s)
        {
            _s = s;
        }

        public NombrellanSpawner()
            : base()
        {
            _className = "NombrellanSpawner";
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            // parameters must be a SpawnableParameters_Nombrellan; for any other type the cast
            // yields null and the next line throws.
            _params = parameters as SpawnableParameters_Nombrellan;
            TARGETTIME = _params.respawnTime;

            MM25DGame.Instance.Components.Add(this);
            UniqueName = "NombrellanSpawnerinstance";
        }

        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics) return;
            float elapsed;
            elapsed = gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
             _totalElapsed += elapsed;
            // A new umbrella comes once the previous one is removed; the timer keeps running
            // meanwhile.
            if (this._totalElapsed >= TARGETTIME && (instance == null || instance.IsRemoved()))
            {
                // The timer grows while the last umbrella lives, so the remainder can already
                // exceed the interval. With TARGETTIME 3000 and removal at 7000, 4000 remains, and
                // the next umbrella spawns on the first frame after this one is removed.
                _totalElapsed -= TARGETTIME;
                SpawnableParameters_Default parameters = new SpawnableParameters_Default();
                parameters.ClassName = "Nombrellan";
                parameters.inverted = false;
                parameters.XAxisBounded = _params.XAxisBounded;
                parameters.UniqueName = "nombrellan";
                parameters.Position = _params.Position;
                instance = new Nombrellan();
                instance.Init(parameters);
                // SetDirection must follow Init, because Init creates the body it sets.
                instance.SetDirection(_params.direction);

            }
        }
    }
}
