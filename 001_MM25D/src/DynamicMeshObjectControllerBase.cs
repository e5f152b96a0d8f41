/*
 * Abstract base for controllers of dynamic mesh objects. Subclasses get their parameters and
 * target object through Init and supply their own activate, deactivate and remove steps.
 */
using MM25DContentLibBase;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public abstract class DynamicMeshObjectControllerBase : GameComponent
    {
        protected bool ad = false;
        public abstract void Init( DynamicMeshControllerParametersBase param, DynamicMeshObject din );

        public DynamicMeshObjectControllerBase()
            : base( MM25DGame.Instance )
        {
            // Adding itself here puts every controller into the game's component list as soon as
            // it is constructed, so subclasses need not register themselves.
            MM25DGame.Instance.Components.Add( this );
        }

        public abstract void Activate();

        public abstract void Deactivate();


        public abstract void Remove();
    }
}
