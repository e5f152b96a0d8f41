/*
 * Invisible spawner that keeps at most one Telly alive at a time. Update counts a timer down only
 * while the spawn point is inside the camera frustum. When the timer is below zero and no Telly is
 * alive, it creates one 5 units above the point and restarts the 3500 ms wait. The Telly's Remove
 * calls DeleteTelly, which clears the slot.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using MM25DContentLibBase;

using BEPUphysics;
using BEPUphysics.MathExtensions;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Materials;
using BEPUphysics.DataStructures;
namespace MM25D
{
    public class TellySpawner : Robot
    {
        public SpriteObject Body
        {
            get
            {
                return _sprite;
            }
        }
         /// <summary>
         /// Clears the slot whichever Telly is passed, which lets Update spawn again.
         /// </summary>
         public void DeleteTelly(Telly s)
        {
            instance = null;
        }

         private float _elapsedTime;
         /// <summary>
         /// Delay between spawns, in speed-scaled milliseconds.
         /// </summary>
         private float SPEEDGENERATION = 3500;

         Telly instance;

        MM25DContentLibBase.SpawnableParametersBase _params;
        public TellySpawner()
        {
            _className = "TellySpawner";
            UniqueName = "TellySpawner";
            // Starting at 0 means the first Telly appears on the first in-view frame with nonzero
            // elapsed time.
            _elapsedTime = 0;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            _params = parameters;
            XdistanceActivate = float.MaxValue;
            YdistanceActivate = float.MaxValue;

            MM25DGame.Instance.Components.Add(this);
        }
        public override void Activate(object sender)
        {
            if (!_activated)
            {
                _activated = true;
            }
        }

        public override void Deactivate(object sender)
        {
        }

        public override void Update(GameTime gameTime)
        {
            if (!_activated)
                Activate(null);
            else
                Deactivate(null);

            base.Update(gameTime);

            if (!_activated)
                return;

            // A partly visible point also counts; only a point fully outside the frustum pauses
            // the countdown.
            if (MM25DGame.Instance.Camera.BoundingFrustum.Contains((_params.Position)) != ContainmentType.Disjoint)
            {
                _elapsedTime -= gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            }

            // The timer keeps running while a Telly lives. If a Telly outlasts 3500 ms, its
            // replacement spawns on the next Update after removal, whether the point is in view or
            // not.
            if (_elapsedTime < 0 && instance == null)
            {
                _elapsedTime = SPEEDGENERATION;
                MM25DContentLibBase.SpawnableParameters_Default spwnParams = new SpawnableParameters_Default();
                spwnParams.ClassName = "Telly";
                spwnParams.Position = _params.Position + new Vector3(0, 5, 0);
                spwnParams.UniqueName = "telly";
                // The new Telly inherits the axis binding and this spawner's inverted flag.
                spwnParams.XAxisBounded = _params.XAxisBounded;
                spwnParams.inverted = InvertMovement();

                Telly r = new Telly(this);
                r.Init(spwnParams);
                instance = r;
            }
        }
    }
}
