/*
 * Drops JunkBlock hazards from a fixed point at a regular interval. Init reads the interval and a
 * one-time start offset from the JunkBlock parameters and places a small box that takes part in no
 * collision pairs. Update waits out the offset once, then each time the interval elapses spawns a
 * block 5 units above the box, passing on its axis and inversion settings. Each spawned block
 * registers itself with physics and the game components.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.MathExtensions;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Materials;
using BEPUphysics.CollisionTests;

namespace MM25D
{
    public class JunkBlockSpawner : Robot
    {
        BEPUphysics.Entities.Prefabs.Box _body;
        public SpriteObject Body { get { return _sprite; } }
        /// <summary>
        /// Spawn interval in milliseconds, scaled by Globals.speedPlayer as time accumulates;
        /// copied from param.delay in Init.
        /// </summary>
        float SPEEDGENERATION;
        float _elapsedTime;
        float _delay;
        float _offset;
        bool xAxis;
        /// <summary>
        /// True while the initial offset is still being waited out; Init clears it when the offset
        /// is 0.
        /// </summary>
        bool offset = true;
        public JunkBlockSpawner()
            : base()
        {
            distanceDeActivate = 700;
            this._className = "JunkBlockSpawner";
            _life = 3;
            // SPEEDGENERATION is still 0 here, so the timer starts at 0 and the first spawn waits
            // a full offset plus interval.
            _elapsedTime = SPEEDGENERATION;
            damageID = damageID.ACID;
            damageVal = 2;
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // The cast expects JunkBlock parameters; delay and offset come from it, while
            // position, name and axis still come from the base parameters.
            MM25DContentLibBase.SpawnableParameters_JunkBlock param = parameters as MM25DContentLibBase.SpawnableParameters_JunkBlock;
            this._delay = param.delay;
            this._offset = param.offset;
            SPEEDGENERATION = this._delay;
            XdistanceActivate = float.MaxValue;
            YdistanceActivate = float.MaxValue;
            _body = new BEPUphysics.Entities.Prefabs.Box(parameters.Position, 8, 8, 8);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            // NoBroadPhase keeps the box out of collision detection entirely, so it serves only as
            // a position anchor.
            _body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            xAxis = parameters.XAxisBounded;
            this.UniqueName = parameters.UniqueName;
            EntityTag et = new EntityTag();
            et.Owner = this;
            _body.Tag = et;

            _body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
            MM25DGame.Instance.Components.Add(this);
            if (_offset == 0)
            {
                offset = false;
            }
        }
        public override void Update(GameTime gameTime)
        {
            // Called every frame, unlike the other robots here, which call it only once activated.
            Deactivate(null);
            base.Update(gameTime);
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            // Example: offset 500 ms with 16 ms frames; at 512 the 12 ms remainder is kept and
            // counts toward the first interval.
            if (offset)
            {
                if (_elapsedTime >= _offset)
                {
                    _elapsedTime -= _offset;
                    offset = false;
                }
                else
                {
                    return;
                }
            }
            if (_elapsedTime >= SPEEDGENERATION)
            {
                // Resetting to 0 instead of subtracting drops any overshoot; with a delay of 0 a
                // block spawns every frame.
                _elapsedTime = 0;
                MM25DContentLibBase.SpawnableParameters_Default param = new MM25DContentLibBase.SpawnableParameters_Default();
                param.ClassName = "JunkBlock";
                param.Position = this._body.Position + new Vector3(0, 5, 0);
                param.UniqueName = "JunkBlock";
                param.XAxisBounded = xAxis;
                param.inverted = InvertMovement();

                // JunkBlock.Init adds the block to the physics system and game components, which
                // keep it alive.
                JunkBlock w = new JunkBlock();
                w.Init(param);
            }
        }
        public override void Kill()
        {
            base.Kill();
        }
        public override void Remove()
        {
           base.Remove();
        }
    }
}
