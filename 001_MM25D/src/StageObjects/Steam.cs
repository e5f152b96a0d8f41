/*
 * A 7 by 20 by 7 physics box with a steam animation, which SteamGroup switches on and off. Enable
 * and Disable change both its collisions and its animation.
 */
using System;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Microsoft.Xna.Framework;


namespace MM25D.StageObjects
{
    public class Steam : SpriteObject
    {
        public Steam(Vector3 position)
            : base(new Box(position, 7, 20, 7))
        {
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            Body.IsAffectedByGravity = true;
            MM25DGame.Instance.PhysicsSystem.Add(Body);

            CenterOffsetY = -26;
            TextureResizeFactor = 0.3f;


            this.AnimationSet = Globals.AnimationSets["Steam"];
            setAnimationSequence("Idle", false, 0, 0, -1, true);
        }


        public void Enable()
        {
            // Defer lets the group's rules decide collisions again. It is set before the early
            // return, so it applies even while the sprite is already showing.
            Body.CollisionInformation.CollisionRules.Personal = CollisionRule.Defer;

            // The early return keeps a repeated Enable from restarting Appear.
            if (GetAnimSequence().Equals("Appear") || GetAnimSequence().Equals("Loop"))
                return;
            setAnimationSequence("Appear", false, 0, 0, -1, true);
            setNextAnimationSequence("Loop");
        }

        public void Disable()
        {
            // NoBroadPhase takes the body out of collision detection while the Dissapear animation
            // plays.
            Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
            if (GetAnimSequence().Equals("Dissapear") || GetAnimSequence().Equals("Idle"))
                return;
            setAnimationSequence("Dissapear", false, 0, 0, -1, true);
            setNextAnimationSequence("Idle");
        }

    }
}
