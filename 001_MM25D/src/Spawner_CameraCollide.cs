/*
 * Spawns one object, chosen by class name in its parameters, when an axis-aligned box in the level
 * overlaps the camera frustum or when activated. Init builds the box and registers the component;
 * Update tests visibility once accumulated time passes the game tick, and both paths go through
 * Spawn. Spawn creates the object by reflection at most once, and only when the player's current
 * axis and distance rules allow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BEPUphysics;
using MM25DContentLibBase;

namespace MM25D
{
    public class Spawner_CameraCollide : Spawner
    {
        private BoundingBox _bbox;

        private bool _visible;

        private bool _visibilityChanged;

        protected ISpawnable _spawnedObject;

        private SpawnerParameters_CameraCollide _myParams;

        public override void Init(SpawnerParametersBase param)
        {
            _myParams = (SpawnerParameters_CameraCollide)param;

            _uniqueName = param.UniqueName;

            // Box centred on BBoxPosition: position (10,0,0) with size (4,4,4) gives corners
            // (8,-2,-2) and (12,2,2).
            _bbox = new BoundingBox(_myParams.BBoxPosition - _myParams.BBoxSize / 2.0f, 
                                    _myParams.BBoxPosition + _myParams.BBoxSize / 2.0f);

            MM25DGame.Instance.Components.Add(this);
        }

        public override void DoActivate(object sender)
        {
            Spawn(_myParams.SpawnableParams);
        }

        public override void DoDeactivate(object sender)
        {
        }

        public override void Remove()
        {
            base.Remove();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            double elapsed = gameTime.ElapsedGameTime.TotalSeconds;
            _elapsed += elapsed;
            if (_elapsed > Globals.GameTick)
            {
                // Any overlap counts as visible, not just full containment.
                if (MM25DGame.Instance.Camera.BoundingFrustum.Contains(_bbox) != ContainmentType.Disjoint)
                {
                    _visibilityChanged = !_visible;
                    _visible = true;
                }
                else
                {
                    _visibilityChanged = _visible;
                    _visible = false;
                }

                if (_visible)
                {
                    Spawn(_myParams.SpawnableParams);
                }

                _elapsed -= elapsed;
            }
        }

        private void Spawn(SpawnableParametersBase parameters)
        {
            // _spawnedObject stays set after the first spawn, so each spawner yields one object; a
            // removed spawner, renamed "DISPOSED", yields none.
            if (_spawnedObject == null && !UniqueName.Equals ("DISPOSED"))
            {
                // ZAxisBounded spawns only while player 0's ignored axis is Z; XAxisBounded only
                // while it is not.
                if (_myParams.ZAxisBounded && !MM25DGame.Instance.Players[0].Robot.CurrentIgnoredAxisISZ())
                {
                    return;
                }

                if (_myParams.XAxisBounded && MM25DGame.Instance.Players[0].Robot.CurrentIgnoredAxisISZ())
                {
                    return;
                }

                // Sphinx and WilyCapsule bypass the distance rules. For other classes with
                // MinDistanceToPlayer 20, player 0 at distance 25 in single-player returns, while
                // at 15 the block is skipped and the object spawns; in multiplayer a distant
                // player 0 is let through when player 1 is within range.
                if (Vector3.Distance(MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position, _myParams.BBoxPosition) > _myParams.MinDistanceToPlayer 
                    || parameters.ClassName.Equals("Sphinx") 
                    || parameters.ClassName.Equals("WilyCapsule"))
                {
                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER
                        || MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SPARKMAN
                        || MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.CHALLENGE)
                    {
                        if (!parameters.ClassName.Equals("Sphinx")
                            && !parameters.ClassName.Equals("WilyCapsule"))
                        {
                            return;
                        }
                    }

                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER
                        && Vector3.Distance(MM25DGame.Instance.Players[1].Robot.Sprite.Body.Position, _myParams.BBoxPosition) > _myParams.MinDistanceToPlayer
                        && !parameters.ClassName.Equals("Sphinx")
                        && !parameters.ClassName.Equals("WilyCapsule"))
                    {
                        return;
                    }
                }

                // ClassName must name an ISpawnable type in the MM25D namespace.
                Type t = Type.GetType("MM25D." + parameters.ClassName);
                Activator.CreateInstance(t);
                _spawnedObject = (ISpawnable)Activator.CreateInstance(t);
                _spawnedObject.Init(parameters);
            }
        }
    }
}
