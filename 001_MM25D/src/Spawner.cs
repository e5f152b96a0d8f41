/*
 * Base for spawner components bound to the game instance; subclasses supply Init, activation and
 * deactivation, and may track time in _elapsed.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using MM25DContentLibBase;

namespace MM25D
{
    public abstract class Spawner : GameComponent, IActivatable
    {
        protected double _elapsed;

        protected string _uniqueName;

        public abstract void Init(SpawnerParametersBase param);

        public abstract void DoActivate(object sender);

        public abstract void DoDeactivate(object sender);

        public string UniqueName
        {
            get { return _uniqueName; }
            set { _uniqueName = value; }
        }

        public Spawner()
            : base(MM25DGame.Instance)
        {

        }

        /// <summary>
        /// The name "DISPOSED" is what Spawner_CameraCollide.Spawn checks to refuse further spawns.
        /// </summary>
        public virtual void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
            _uniqueName = "DISPOSED";
        }
    }
}
