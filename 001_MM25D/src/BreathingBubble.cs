/*
 * Drives a rising bubble: the constructor builds a radius-1 sphere that collides without solver
 * response, wraps it in a SpriteObject playing the "BreathingBubble" animation and registers
 * itself as a game component. Each Update, while physics is running, pushes the body straight up
 * and sways it around its spawn point, along X normally or along Z for DEPTH orientation. It then
 * scans the body's collision pairs and removes the bubble on touching a stage block or hazard, or
 * once it no longer overlaps water or its sprite is hidden.
 */
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Collidables;
using MM25DContentLibBase;
using System;
using BEPUphysics.CollisionRuleManagement;
using static MM25D.CollisionDefinitions;
using BEPUphysics;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables.MobileCollidables;


namespace MM25D
{
    public class BreathingBubble : GameComponent
    {
        private SpriteObject _sprite;

        /// <summary>
        /// Only DEPTH is checked; it turns on the sprite's RotateZ, which Update uses to pick the
        /// sway axis.
        /// </summary>
        private Orientation _orientation;
        /// <summary>
        /// Spawn position; the sway is an absolute offset from this X or Z, so the bubble
        /// oscillates around it rather than drifting.
        /// </summary>
        private Vector3 originalPos;
        /// <summary>
        /// Sway phase in degrees, stepped by 20 and kept within 0 to 340.
        /// </summary>
        private int _hoverAngle;

        public bool ToDelete()
        {
            return !_sprite.toDraw;

        }

        public void Remove()
        {
            _sprite.Remove();
            MM25DGame.Instance.Components.Remove(this);
        }

        /// <summary>
        /// Sway amplitude: the largest offset, at phase 80 or 100, is sin(80°)·0.4 ≈ 0.39 units.
        /// </summary>
        private float HOVERHEIGHT = 0.4f;
        public BreathingBubble(Vector3 position, Orientation orientation) : base(MM25DGame.Instance)
            {

            _orientation = orientation;

            Sphere body1 = new Sphere(position, 1f);
            // NoSolver keeps collision pairs for Update to read without the solver pushing the
            // bubble off anything.
            body1.CollisionInformation.CollisionRules.Personal = CollisionRule.NoSolver;
            MM25DGame.Instance.PhysicsSystem.Add(body1);

            _sprite = new SpriteObject(body1);
            _sprite.CenterOffsetY = 10.0f;
            _sprite.TextureResizeFactor = 0.3f;
            originalPos = position;

            _sprite.AnimationSet = Globals.AnimationSets["BreathingBubble"];
            _sprite.setAnimationSequence("Bubble", false, 0, 0.0f, -1, true);
           
            if (_orientation == Orientation.DEPTH)
            {
                _sprite.RotateZ = true;
            }
            MM25DGame.Instance.Components.Add(this);
            _sprite.Size = 5;


        }

        public override void Update(GameTime gameTime)
        {

            if (!MM25DGame.Instance.UpdatePhysics)
                return;
            
            bool foundWater = false;
            
            //Y DIRECTION (OPPOSING GRAVITY)
            _sprite.Body.LinearVelocity = Vector3.UnitY * 40f;


            //X DIRECTION (HOVERING BACK AND FORTH)
            if (!_sprite.RotateZ)
            {
                // Position is overwritten each frame rather than driven by velocity; phase 20
                // gives originalPos.X + sin(20°)·0.4 ≈ originalPos.X + 0.137.
                _sprite.Body.Position = new Vector3(originalPos.X + ((float)Math.Sin((double)MathHelper.ToRadians(_hoverAngle)) * HOVERHEIGHT), 
                                                _sprite.Body.Position.Y,
                                                _sprite.Body.Position.Z);
                                                                                              
            }

            //Z DIRECTION (HOVERING BACK AND FORTH)
            else
            {
                _sprite.Body.Position =  new Vector3(_sprite.Body.Position.X,
                                                _sprite.Body.Position.Y,
                                                originalPos.Z + ((float)Math.Sin((double)MathHelper.ToRadians(_hoverAngle)) * HOVERHEIGHT));
            }

            // One full sway cycle takes 18 updates (18 × 20 = 360).
            _hoverAngle +=20;
            _hoverAngle %= 360;

            foreach (CollidablePairHandler collidablepair in _sprite.Body.CollisionInformation.Pairs)
            {
                // Pair entries come in either order, so both groups are tested.
                if ((collidablepair.BroadPhaseOverlap.EntryA.CollisionRules.Group).Equals(CollisionGroups.Water) ||
                    (collidablepair.BroadPhaseOverlap.EntryB.CollisionRules.Group).Equals(CollisionGroups.Water))
                {
                    foundWater = true;
                }

                //Cannot go in/through walls, so delete him if collide with wall
                if ((collidablepair.BroadPhaseOverlap.EntryA.CollisionRules.Group).Equals(CollisionGroups.StageBlock) ||
                        (collidablepair.BroadPhaseOverlap.EntryB.CollisionRules.Group).Equals(CollisionGroups.StageBlock))
                {
                    Remove();
                }
                
                //Others within stage
                if ((collidablepair.BroadPhaseOverlap.EntryA.CollisionRules.Group).Equals(CollisionGroups.StageHazard) ||
                        (collidablepair.BroadPhaseOverlap.EntryB.CollisionRules.Group).Equals(CollisionGroups.StageHazard))
                {
                    Remove();
                }

                collidablepair.ClearContacts();
                collidablepair.CollisionRule = CollisionRule.NoBroadPhase;
            }

            // The bubble must overlap water on every update to survive.
            if (!foundWater || !_sprite.Visible)
            {
                Remove();
            }

            

        }



        /// <summary>
        /// As in XNA, a disposed component leaves the game's components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Game.Components.Remove(this);
            base.Dispose(disposing);
        }
    }
}
