/*
 * Gives an enemy's physics box a set of ray-cast probes that answer movement questions: is there a
 * ceiling, a wall ahead or behind, a player, ground or a landing platform, plus a jump helper and
 * a ground-snapping step. Each probe reads the body's current Space and returns a negative answer
 * when the body is in none. It then casts short rays from fixed points on the box and filters the
 * hits by collision group, static-group membership or the EntityTag on the hit entity. Horizontal
 * probes take their direction from the sprite's MirrorHz flag and Camera.Right(r), while ground
 * probes place their sample points along X or Z according to r.CurrentIgnoredAxisISZ(), so those
 * probes need r to be set. LandObject writes the body's position, and the two HitWallAtAll
 * variants flip MirrorHz and restore it before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables;
using BEPUphysics.PositionUpdating;

namespace MM25D
{
    /// <summary>
    /// Keeps no per-frame results of its own; every query rebuilds its rays from the body's
    /// position at call time, so answers reflect wherever the last physics step left the box.
    /// </summary>
    public class EnemyCharacterController
    {
        /// <summary>
        /// The box every probe casts from; its Position, HalfWidth, HalfHeight, HalfLength and
        /// Space set the ray origins and lengths.
        /// </summary>
        BEPUphysics.Entities.Prefabs.Box _body;
        /// <summary>
        /// Supplies MirrorHz, the facing flag that decides which way the horizontal rays point.
        /// </summary>
        SpriteObject _spriteObject;
        /// <summary>
        /// Robot taken from the sprite body's EntityTag owner at construction. It is passed to
        /// Camera.Right, asked for CurrentIgnoredAxisISZ, compared against hit owners so the
        /// enemy's own body is never reported as a player, and type-tested for RushCoil in
        /// LandObject. It stays null when the sprite body has no tag.
        /// </summary>
        Robot r;

        /// <summary>
        /// Wraps an existing box and sprite without adding the box to a space, so every probe gives
        /// its negative answer until the box belongs to one.
        /// </summary>
        public EnemyCharacterController(BEPUphysics.Entities.Prefabs.Box box, SpriteObject so)
        {
            _body = box;
            // Continuous position updating makes BEPUphysics sweep the box between steps, so a
            // fast-moving enemy is less likely to pass through thin geometry before these probes
            // see it.
            _body.PositionUpdateMode = PositionUpdateMode.Continuous;
            _spriteObject = so;
            // Only a non-null tag is read; it is cast to EntityTag, and if its Owner is not a
            // Robot the as-cast leaves r null.
            if (so.Body.Tag != null)
            {
                r = (so.Body.Tag as EntityTag).Owner as Robot;
            }
        }

        /// <summary>
        /// Reports a ceiling directly above. The ray starts HalfHeight/2 above the center and runs
        /// HalfHeight+1 upward, so with HalfHeight 2 it spans Y+1 to Y+4, reaching 2 units past the
        /// top face at Y+2. Any hit in the StageBlock group, or any StaticGroup, returns true at
        /// once.
        /// </summary>
        public bool HitCeiling()
        {
            // A BEPUphysics entity's Space is null while it is not added to one; with nothing to
            // cast against, the answer is false.
            BEPUphysics.Space space = (BEPUphysics.Space)_body.Space;

            if (space == null)
                return false;

            // An XNA Ray is only a start point and a direction; the reach comes from the maximum
            // length passed to RayCast.
            Microsoft.Xna.Framework.Ray ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, _body.HalfHeight / 2f, 0), Vector3.Up);

            List<RayCastResult> rayResults = new List<RayCastResult>();

            // RayCast appends every hit along the segment, not just the nearest, so the loop below
            // must search them all for a qualifying one.
            space.RayCast(ray, _body.HalfHeight + 1, rayResults);

            // Inside this loop r is the ray-cast result and hides the robot field of the same
            // name.
            foreach (RayCastResult r in rayResults)
            {
                if (r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    return true;
                if (r.HitObject as StaticGroup != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same test as HitCeiling, but the ray starts at the box center, so it reaches only 1 unit
        /// above the top face. With HalfHeight 2 it spans Y to Y+3 against a top at Y+2.
        /// </summary>
        public bool HitCeilingPrecise()
        {
            BEPUphysics.Space space = (BEPUphysics.Space)_body.Space;

            if (space == null)
                return false;

            Microsoft.Xna.Framework.Ray ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, 0), Vector3.Up);

            List<RayCastResult> rayResults = new List<RayCastResult>();

            space.RayCast(ray, _body.HalfHeight + 1, rayResults);

            foreach (RayCastResult r in rayResults)
            {
                if (r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    return true;
                if (r.HitObject as StaticGroup != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Looks above the box for a player body along the same ray as HitCeiling, starting
        /// HalfHeight/2 above center and running HalfHeight+1 long. A hit counts only when it is in
        /// the Player group, is an entity collidable, and its entity's EntityTag owner is not this
        /// enemy's robot r.
        /// </summary>
        public bool HitPlayerUp()
        {
            BEPUphysics.Space space = (BEPUphysics.Space)_body.Space;

            if (space == null)
                return false;

            Microsoft.Xna.Framework.Ray ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, _body.HalfHeight / 2f, 0), Vector3.Up);

            List<RayCastResult> rayResults = new List<RayCastResult>();

            space.RayCast(ray, _body.HalfHeight + 1, rayResults);

            foreach (RayCastResult r_c in rayResults)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                {
                    // Equals is called on the hit's owner, so each Player-group entity that
                    // reaches this test is expected to carry an EntityTag with a non-null Owner.
                    if (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null && !((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner.Equals(r))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks for an obstacle in front, counting stage blocks, pushable-block stops and doors.
        /// Three parallel rays start at HalfHeight/2 above the center, at the center, and
        /// HalfHeight/2 below it, each HalfWidth+3 long. With HalfWidth 1.5 they reach 4.5 from the
        /// center, 3 units past the side face. The upper ray's hits are checked first, then the
        /// lower's, then the middle's, and the first qualifying hit returns true.
        /// </summary>
        public bool HitWallSpringer(bool broadphase = false)
        {
            BEPUphysics.Space space = (BEPUphysics.Space)_body.Space;

            if (space == null)
                return false;

            Microsoft.Xna.Framework.Ray rayX;
            Microsoft.Xna.Framework.Ray rayX3;
            Microsoft.Xna.Framework.Ray rayX2;
            // MirrorHz false casts along the negative of Camera.Right(r) and true casts along it,
            // so "front" follows the sprite's facing; HitBackWall and HitBackPlayer use the
            // opposite mapping.
            if (!_spriteObject.MirrorHz)
            {
                // The three origins differ only in height, sampling the upper, middle and lower
                // parts of the side so both low steps and overhead edges register.
                rayX = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, _body.HalfHeight / 2, 0), -MM25DGame.Instance.Camera.Right(r));
                rayX3 = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, 0), -MM25DGame.Instance.Camera.Right(r));
                rayX2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, _body.HalfHeight / 2, 0), -MM25DGame.Instance.Camera.Right(r));
            }
            else
            {
                rayX = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, _body.HalfHeight / 2, 0), MM25DGame.Instance.Camera.Right(r));
                rayX3 = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, 0), MM25DGame.Instance.Camera.Right(r));
                rayX2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, _body.HalfHeight / 2, 0), MM25DGame.Instance.Camera.Right(r));
            }

            // One list per ray keeps each ray's hits apart; that only sets the checking order,
            // since a qualifying hit in any list returns true.
            List<RayCastResult> rayResultsX = new List<RayCastResult>();
            List<RayCastResult> rayResultsX2 = new List<RayCastResult>();
            List<RayCastResult> rayResultsX15 = new List<RayCastResult>();

            // rayX2, the lower ray, fills rayResultsX2, and rayX3, the middle ray, fills
            // rayResultsX15; the loops below follow that pairing.
            space.RayCast(rayX, _body.HalfWidth + 3, rayResultsX);
            space.RayCast(rayX2, _body.HalfWidth + 3, rayResultsX2);
            space.RayCast(rayX3, _body.HalfWidth + 3, rayResultsX15);

            foreach (RayCastResult r in rayResultsX)
            {
                if (r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                    r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.PushableBlockStop ||
                    r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                {
                    // With broadphase true, a hit counts only when its Personal collision rule
                    // converts to an int above 5; with broadphase false, every hit of a listed
                    // group counts. Under broadphase true, a hit whose rule is 5 or less falls to
                    // the inner else, fails its broadphase check and is skipped, and the loop
                    // moves on to the next hit.
                    if ((int)r.HitObject.CollisionRules.Personal > 5 && broadphase == true)
                    {
                        return true;
                    }
                    else
                        if (broadphase == false)
                        {
                            return true;
                        }
                }
            }
            foreach (RayCastResult r in rayResultsX2)
            {
                if (r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                    r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.PushableBlockStop ||
                    r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                {
                    if ((int)r.HitObject.CollisionRules.Personal > 5 && broadphase == true)
                    {
                        return true;
                    }
                    else
                        if (broadphase == false)
                        {
                            return true;
                        }
                }
            }
            foreach (RayCastResult r in rayResultsX15)
            {
                if (r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                    r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.PushableBlockStop ||
                    r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                {
                    if ((int)r.HitObject.CollisionRules.Personal > 5 && broadphase == true)
                    {
                        return true;
                    }
                    else
                        if (broadphase == false)
                        {
                            return true;
                        }
                }
            }
            return false;
        }

        /// <summary>
        /// The same three-ray front probe and broadphase rule as HitWallSpringer, but only the
        /// StageBlock and Door groups block here; a PushableBlockStop is passed over.
        /// </summary>
        public bool HitWall(bool broadphase = false)
        {
            BEPUphysics.Space space = (BEPUphysics.Space)_body.Space;

            if (space == null)
                return false;

            Microsoft.Xna.Framework.Ray rayX;
            Microsoft.Xna.Framework.Ray rayX3;
            Microsoft.Xna.Framework.Ray rayX2;
            if (!_spriteObject.MirrorHz)
            {
                rayX = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, _body.HalfHeight / 2, 0), -MM25DGame.Instance.Camera.Right(r));
                rayX3 = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, 0), -MM25DGame.Instance.Camera.Right(r));
                rayX2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, _body.HalfHeight / 2, 0), -MM25DGame.Instance.Camera.Right(r));
            }
            else
            {
                rayX = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, _body.HalfHeight / 2, 0), MM25DGame.Instance.Camera.Right(r));
                rayX3 = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, 0), MM25DGame.Instance.Camera.Right(r));
                rayX2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, _body.HalfHeight / 2, 0), MM25DGame.Instance.Camera.Right(r));
            }

            List<RayCastResult> rayResultsX = new List<RayCastResult>();
            List<RayCastResult> rayResultsX2 = new List<RayCastResult>();
            List<RayCastResult> rayResultsX15 = new List<RayCastResult>();

            space.RayCast(rayX, _body.HalfWidth + 3, rayResultsX);
            space.RayCast(rayX2, _body.HalfWidth + 3, rayResultsX2);
            space.RayCast(rayX3, _body.HalfWidth + 3, rayResultsX15);

            foreach (RayCastResult r in rayResultsX)
            {
                if (r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                    r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                {
                    if ((int)r.HitObject.CollisionRules.Personal > 5 && broadphase == true)
                    {
                        return true;
                    }
                    else
                        if (broadphase == false)
                        {
                            return true;
                        }
                }
            }
            foreach (RayCastResult r in rayResultsX2)
            {
                if (r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                    r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                {
                    if ((int)r.HitObject.CollisionRules.Personal > 5 && broadphase == true)
                    {
                        return true;
                    }
                    else
                        if (broadphase == false)
                        {
                            return true;
                        }
                }
            }
            foreach (RayCastResult r in rayResultsX15)
            {
                if (r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                    r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                {
                    if ((int)r.HitObject.CollisionRules.Personal > 5 && broadphase == true)
                    {
                        return true;
                    }
                    else
                        if (broadphase == false)
                        {
                            return true;
                        }
                }
            }
            return false;
        }

        /// <summary>
        /// Front wall test with wider-spaced rays starting at the top-face height (Y+HalfHeight),
        /// the center and the bottom-face height (Y-HalfHeight), so an obstacle that overlaps only
        /// an edge of the box is still caught. A hit counts when it is in the StageBlock group or
        /// is a StaticGroup, with no broadphase filter and no door handling.
        /// </summary>
        public bool HitWallPrecise()
        {
            BEPUphysics.Space space = (BEPUphysics.Space)_body.Space;

            if (space == null)
                return false;

            Microsoft.Xna.Framework.Ray rayX;
            Microsoft.Xna.Framework.Ray rayX3;
            Microsoft.Xna.Framework.Ray rayX2;
            if (!_spriteObject.MirrorHz)
            {
                // These origins sit at the full HalfHeight, twice as far from center as in
                // HitWall: with HalfHeight 2 they are at Y+2 and Y-2 instead of Y+1 and Y-1.
                rayX = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, _body.HalfHeight, 0), -MM25DGame.Instance.Camera.Right(r));
                rayX3 = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, 0), -MM25DGame.Instance.Camera.Right(r));
                rayX2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, _body.HalfHeight, 0), -MM25DGame.Instance.Camera.Right(r));
            }
            else
            {
                rayX = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, _body.HalfHeight, 0), MM25DGame.Instance.Camera.Right(r));
                rayX3 = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, 0), MM25DGame.Instance.Camera.Right(r));
                rayX2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, _body.HalfHeight, 0), MM25DGame.Instance.Camera.Right(r));
            }

            List<RayCastResult> rayResultsX = new List<RayCastResult>();
            List<RayCastResult> rayResultsX2 = new List<RayCastResult>();
            List<RayCastResult> rayResultsX15 = new List<RayCastResult>();

            space.RayCast(rayX, _body.HalfWidth + 3, rayResultsX);
            space.RayCast(rayX2, _body.HalfWidth + 3, rayResultsX2);
            space.RayCast(rayX3, _body.HalfWidth + 3, rayResultsX15);

            // StageBlock-group hits count whatever their Personal rule, and the StaticGroup test
            // catches static geometry whatever its group.
            foreach (RayCastResult r in rayResultsX)
            {
                if (r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    return true;
                if (r.HitObject as StaticGroup != null)
                    return true;
            }
            foreach (RayCastResult r in rayResultsX2)
            {
                if (r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    return true;
                if (r.HitObject as StaticGroup != null)
                    return true;
            }
            foreach (RayCastResult r in rayResultsX15)
            {
                if (r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    return true;
                if (r.HitObject as StaticGroup != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror of HitWallPrecise that looks behind: MirrorHz false casts along +Camera.Right(r)
        /// and true along its negative. Origins, the HalfWidth+3 length and the
        /// StageBlock/StaticGroup test are unchanged.
        /// </summary>
        public bool HitBackWall()
        {
            BEPUphysics.Space space = (BEPUphysics.Space)_body.Space;

            if (space == null)
                return false;

            Microsoft.Xna.Framework.Ray rayX;
            Microsoft.Xna.Framework.Ray rayX3;
            Microsoft.Xna.Framework.Ray rayX2;
            if (!_spriteObject.MirrorHz)
            {
                rayX = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, _body.HalfHeight, 0), MM25DGame.Instance.Camera.Right(r));
                rayX3 = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, 0), MM25DGame.Instance.Camera.Right(r));
                rayX2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, _body.HalfHeight, 0), MM25DGame.Instance.Camera.Right(r));
            }
            else
            {
                rayX = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, _body.HalfHeight, 0), -MM25DGame.Instance.Camera.Right(r));
                rayX3 = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, 0), -MM25DGame.Instance.Camera.Right(r));
                rayX2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, _body.HalfHeight, 0), -MM25DGame.Instance.Camera.Right(r));
            }

            List<RayCastResult> rayResultsX = new List<RayCastResult>();
            List<RayCastResult> rayResultsX2 = new List<RayCastResult>();
            List<RayCastResult> rayResultsX15 = new List<RayCastResult>();

            space.RayCast(rayX, _body.HalfWidth + 3, rayResultsX);
            space.RayCast(rayX2, _body.HalfWidth + 3, rayResultsX2);
            space.RayCast(rayX3, _body.HalfWidth + 3, rayResultsX15);

            foreach (RayCastResult r in rayResultsX)
            {
                if (r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    return true;
                if (r.HitObject as StaticGroup != null)
                    return true;
            }
            foreach (RayCastResult r in rayResultsX2)
            {
                if (r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    return true;
                if (r.HitObject as StaticGroup != null)
                    return true;
            }
            foreach (RayCastResult r in rayResultsX15)
            {
                if (r.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    return true;
                if (r.HitObject as StaticGroup != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Looks in front for a player body using the edge-and-center origins of HitWallPrecise and
        /// length HalfWidth+3. A hit counts when it is a Player-group entity collidable whose
        /// EntityTag owner is not this robot.
        /// </summary>
        public bool HitPlayerFront()
        {
            BEPUphysics.Space space = (BEPUphysics.Space)_body.Space;

            if (space == null)
                return false;

            Microsoft.Xna.Framework.Ray rayX;
            Microsoft.Xna.Framework.Ray rayX3;
            Microsoft.Xna.Framework.Ray rayX2;
            if (!_spriteObject.MirrorHz)
            {
                rayX = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, _body.HalfHeight, 0), -MM25DGame.Instance.Camera.Right(r));
                rayX3 = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, 0), -MM25DGame.Instance.Camera.Right(r));
                rayX2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, _body.HalfHeight, 0), -MM25DGame.Instance.Camera.Right(r));
            }
            else
            {
                rayX = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, _body.HalfHeight, 0), MM25DGame.Instance.Camera.Right(r));
                rayX3 = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, 0), MM25DGame.Instance.Camera.Right(r));
                rayX2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, _body.HalfHeight, 0), MM25DGame.Instance.Camera.Right(r));
            }

            List<RayCastResult> rayResultsX = new List<RayCastResult>();
            List<RayCastResult> rayResultsX2 = new List<RayCastResult>();
            List<RayCastResult> rayResultsX15 = new List<RayCastResult>();

            space.RayCast(rayX, _body.HalfWidth + 3, rayResultsX);
            space.RayCast(rayX2, _body.HalfWidth + 3, rayResultsX2);
            space.RayCast(rayX3, _body.HalfWidth + 3, rayResultsX15);

            // Each loop ends the method at the first player hit not owned by this robot; apart
            // from the HalfWidth+3 reach, no distance filter applies.
            foreach (RayCastResult r_c in rayResultsX)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                {
                    if (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null && !((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner.Equals(r))
                    {
                        return true;
                    }
                }
            }
            foreach (RayCastResult r_c in rayResultsX2)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                {
                    if (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null && !((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner.Equals(r))
                    {
                        return true;
                    }
                }
            }
            foreach (RayCastResult r_c in rayResultsX15)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                {
                    if (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null && !((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner.Equals(r))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Player test behind the enemy: the direction mapping of HitBackWall combined with the
        /// owner filter of HitPlayerFront.
        /// </summary>
        public bool HitBackPlayer()
        {
            BEPUphysics.Space space = (BEPUphysics.Space)_body.Space;

            if (space == null)
                return false;

            Microsoft.Xna.Framework.Ray rayX;
            Microsoft.Xna.Framework.Ray rayX3;
            Microsoft.Xna.Framework.Ray rayX2;
            if (!_spriteObject.MirrorHz)
            {
                rayX = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, _body.HalfHeight, 0), MM25DGame.Instance.Camera.Right(r));
                rayX3 = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, 0), MM25DGame.Instance.Camera.Right(r));
                rayX2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, _body.HalfHeight, 0), MM25DGame.Instance.Camera.Right(r));
            }
            else
            {
                rayX = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, _body.HalfHeight, 0), -MM25DGame.Instance.Camera.Right(r));
                rayX3 = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, 0), -MM25DGame.Instance.Camera.Right(r));
                rayX2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, _body.HalfHeight, 0), -MM25DGame.Instance.Camera.Right(r));
            }

            List<RayCastResult> rayResultsX = new List<RayCastResult>();
            List<RayCastResult> rayResultsX2 = new List<RayCastResult>();
            List<RayCastResult> rayResultsX15 = new List<RayCastResult>();

            space.RayCast(rayX, _body.HalfWidth + 3, rayResultsX);
            space.RayCast(rayX2, _body.HalfWidth + 3, rayResultsX2);
            space.RayCast(rayX3, _body.HalfWidth + 3, rayResultsX15);

            foreach (RayCastResult r_c in rayResultsX)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                {
                    if (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null && !((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner.Equals(r))
                    {
                        return true;
                    }
                }
            }
            foreach (RayCastResult r_c in rayResultsX2)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                {
                    if (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null && !((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner.Equals(r))
                    {
                        return true;
                    }
                }
            }
            foreach (RayCastResult r_c in rayResultsX15)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                {
                    if (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null && !((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner.Equals(r))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reports whether either side is blocked by calling HitWall once for each facing. Both
        /// directions are always evaluated, so a wall on only one side gives true whichever way the
        /// sprite faces.
        /// </summary>
        public bool HitWallAtAll(bool broadphase = false)
        {
            // The save has to come first and the restore last; returning between them would leave
            // the sprite facing whichever direction was last forced, and anything reading MirrorHz
            // during these calls sees the temporary values.
            bool spriteMirror = _spriteObject.MirrorHz;
            _spriteObject.MirrorHz = false;
            bool b2 = HitWall(broadphase);
            _spriteObject.MirrorHz = true;
            bool b1 = HitWall(broadphase);
            _spriteObject.MirrorHz = spriteMirror;
            return (b1 || b2);
        }

        /// <summary>
        /// The same two-sided check as HitWallAtAll, except that it always passes true to HitWall,
        /// so only hits whose Personal rule converts to an int above 5 count.
        /// </summary>
        public bool HitWallAtAllNoBroadphase()
        {
            bool spriteMirror = _spriteObject.MirrorHz;
            _spriteObject.MirrorHz = false;
            bool b2 = HitWall(true);
            _spriteObject.MirrorHz = true;
            bool b1 = HitWall(true);
            _spriteObject.MirrorHz = spriteMirror;
            return (b1 || b2);
        }

        /// <summary>
        /// Predicate that accepts only entries in the StageBlock collision group and returns false
        /// for every other group.
        /// </summary>
        private bool FilterStatic(BEPUphysics.BroadPhaseEntries.BroadPhaseEntry entry)
        {
            if (entry.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the bounding box of a stage block under the front or back edge of the box. Two
        /// downward rays start at center height, offset by ±HalfWidth on X when
        /// r.CurrentIgnoredAxisISZ() is true or by ±HalfLength on Z otherwise. Each runs
        /// HalfHeight+1. The first StageBlock hit of the first ray wins, and the second ray's hits
        /// are checked only when the first has none.
        /// </summary>
        public Microsoft.Xna.Framework.BoundingBox GetGroundBoundingBox()
        {
            BEPUphysics.Space space = (BEPUphysics.Space)_body.Space;

            // A default BoundingBox is returned both when there is no space and when no stage
            // block is found, so callers cannot tell those cases apart from the result.
            if (space == null)
                return new Microsoft.Xna.Framework.BoundingBox();

            Microsoft.Xna.Framework.Ray ray;

            #region Slopes
            // Example: with HalfWidth 1 and the body at (5, 10, 0), a true result places the two
            // origins at (6, 10, 0) and (4, 10, 0).
            if (r.CurrentIgnoredAxisISZ())
            {
                ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(_body.HalfWidth, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            else
            {
                ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, _body.HalfLength),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            #endregion

            Microsoft.Xna.Framework.Ray ray2;

            #region Slopes
            if (r.CurrentIgnoredAxisISZ())
            {
                ray2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(_body.HalfWidth, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            else
            {
                ray2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, 0, _body.HalfLength),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            #endregion

            List<RayCastResult> rayResults = new List<RayCastResult>();
            List<RayCastResult> rayResults2 = new List<RayCastResult>();

            // With HalfHeight 2 and the center at Y 10, each ray runs from 10 down to 7, one unit
            // below the bottom face at 8.
            space.RayCast(ray, _body.HalfHeight + 1f, rayResults);

            space.RayCast(ray2, _body.HalfHeight + 1f, rayResults2);

            foreach (RayCastResult r_c in rayResults)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    // This is the bounding box of the whole hit object, not of the hit point, so a
                    // long block returns its full extent.
                    return r_c.HitObject.BoundingBox;

                }
            }
            foreach (RayCastResult r_c in rayResults2)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    return r_c.HitObject.BoundingBox;

                }
            }

            return new Microsoft.Xna.Framework.BoundingBox();
        }

        /// <summary>
        /// Stricter than OnGround: both edge rays, placed as in GetGroundBoundingBox and
        /// HalfHeight+1 long, must hit a StageBlock or a StaticGroup. An enemy hanging halfway over
        /// a ledge therefore gets false. No height tolerance applies; any hit within the ray's
        /// reach counts.
        /// </summary>
        public bool CompletelyOnGround()
        {
            BEPUphysics.Space space = (BEPUphysics.Space)_body.Space;

            if (space == null)
                return false;

            Microsoft.Xna.Framework.Ray ray;

            #region Slopes
            if (r.CurrentIgnoredAxisISZ())
            {
                ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(_body.HalfWidth, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            else
            {
                ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, _body.HalfLength),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            #endregion

            Microsoft.Xna.Framework.Ray ray2;

            #region Slopes
            if (r.CurrentIgnoredAxisISZ())
            {
                ray2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(_body.HalfWidth, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            else
            {
                ray2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, 0, _body.HalfLength),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            #endregion

            List<RayCastResult> rayResults = new List<RayCastResult>();
            List<RayCastResult> rayResults2 = new List<RayCastResult>();

            space.RayCast(ray, _body.HalfHeight + 1f, rayResults);

            space.RayCast(ray2, _body.HalfHeight + 1f, rayResults2);

            // b1 tracks the first edge ray and b2 the second; the loops never stop early, they
            // only latch their flag.
            bool b1 = false;
            bool b2 = false;

            foreach (RayCastResult r_c in rayResults)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    b1 = true;
                // StaticGroup hits count here whatever their collision group.
                if (r_c.HitObject as StaticGroup != null)
                    b1 = true;
            }

            foreach (RayCastResult r_c in rayResults2)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    b2 = true;
                if (r_c.HitObject as StaticGroup != null)
                    b2 = true;
            }

            // Both flags must be set; with only one edge over ground the result is false.
            return b1 && b2;
        }

        /// <summary>
        /// Detects standing on a landing platform. Two edge rays, each HalfHeight+3 long, look for
        /// hits tagged with type SpaceShipLanding whose contact Y lies within 1.1 of the feet
        /// height, Position.Y - HalfHeight. Example: Position.Y 10 and HalfHeight 2 put the feet at
        /// 8, so a hit at Y 7.2 is 0.8 away and counts, while one at 6.5 is 1.5 away and does not.
        /// </summary>
        public bool OnLandingPlatform()
        {
            BEPUphysics.Space space = (BEPUphysics.Space)_body.Space;

            if (space == null)
                return false;

            Microsoft.Xna.Framework.Ray ray;

            #region Slopes
            if (r.CurrentIgnoredAxisISZ())
            {
                ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(_body.HalfWidth, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            else
            {
                ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, _body.HalfLength),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            #endregion

            Microsoft.Xna.Framework.Ray ray2;

            #region Slopes
            if (r.CurrentIgnoredAxisISZ())
            {
                ray2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(_body.HalfWidth, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            else
            {
                ray2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, 0, _body.HalfLength),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            #endregion

            List<RayCastResult> rayResults = new List<RayCastResult>();
            List<RayCastResult> rayResults2 = new List<RayCastResult>();

            // The longer reach of HalfHeight+3 only widens the search; the 1.1 tolerance against
            // the feet height still decides what counts.
            space.RayCast(ray, _body.HalfHeight + 3, rayResults);

            space.RayCast(ray2, _body.HalfHeight + 3, rayResults2);

            bool b1 = false;
            bool b2 = false;

            foreach (RayCastResult r_c in rayResults)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    // For StageBlock hits the null checks on the entity collidable and its tag let
                    // untagged blocks be skipped.
                    if ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable) != null)
                    {
                        if ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag != null &&
                           ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Type == EntityTag.EntityType.SpaceShipLanding &&
                            Math.Abs(r_c.HitData.Location.Y - (_body.Position.Y - _body.HalfHeight)) <= 1.1f)
                            b1 = true;
                    }

                }
                if (r_c.HitObject as StaticGroup != null)
                {
                    if (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null &&
                        (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Tag as EntityTag != null &&
                        ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Tag as EntityTag).Type == EntityTag.EntityType.SpaceShipLanding &&
                        Math.Abs(r_c.HitData.Location.Y - (_body.Position.Y - _body.HalfHeight)) <= 1.1f)
                        b1 = true;
                }

            }

            foreach (RayCastResult r_c in rayResults2)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    if ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable) != null)
                    {
                        if ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Tag as EntityTag != null &&
                           ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Tag as EntityTag).Type == EntityTag.EntityType.SpaceShipLanding &&
                            Math.Abs(r_c.HitData.Location.Y - (_body.Position.Y - _body.HalfHeight)) <= 1.1f)
                            b2 = true;
                    }

                }
                if (r_c.HitObject as StaticGroup != null)
                {
                    if (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null &&
                        (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Tag as EntityTag != null &&
                        ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Tag as EntityTag).Type == EntityTag.EntityType.SpaceShipLanding &&
                        Math.Abs(r_c.HitData.Location.Y - (_body.Position.Y - _body.HalfHeight)) <= 1.1f)
                        b2 = true;
                }
            }

            // Unlike CompletelyOnGround, one edge on the platform is enough.
            return b1 || b2;
        }

        /// <summary>
        /// General ground test with three downward rays from the front edge, the back edge and the
        /// center, each HalfHeight+2 long so they reach 2 units below the bottom face. A StageBlock
        /// or StaticGroup hit counts only if its contact Y lies within 1.1 of the feet height,
        /// Position.Y - HalfHeight. A box resting slightly above the floor or sunk slightly into it
        /// still counts, but a floor 1.5 or more below does not.
        /// </summary>
        public bool OnGround()
        {
            BEPUphysics.Space space = (BEPUphysics.Space)_body.Space;

            if (space == null)
                return false;

            Microsoft.Xna.Framework.Ray ray;

            #region Slopes
            if (r.CurrentIgnoredAxisISZ())
            {
                ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(_body.HalfWidth, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            else
            {
                ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, _body.HalfLength),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            #endregion

            Microsoft.Xna.Framework.Ray ray2;

            #region Slopes
            if (r.CurrentIgnoredAxisISZ())
            {
                ray2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(_body.HalfWidth, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            else
            {
                ray2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, 0, _body.HalfLength),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            #endregion

            Microsoft.Xna.Framework.Ray ray3;

            #region Slopes
            // The center ray does not depend on the axis, so both branches build the same ray.
            if (r.CurrentIgnoredAxisISZ())
            {
                ray3 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            else
            {
                ray3 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            #endregion

            List<RayCastResult> rayResults = new List<RayCastResult>();
            List<RayCastResult> rayResults2 = new List<RayCastResult>();
            List<RayCastResult> rayResults3 = new List<RayCastResult>();

            space.RayCast(ray, _body.HalfHeight + 2f, rayResults);

            space.RayCast(ray2, _body.HalfHeight + 2f, rayResults2);

            // The center ray's hits are appended to rayResults2, so the loop over rayResults2
            // judges back-edge and center hits together.
            space.RayCast(ray3, _body.HalfHeight + 2f, rayResults2);

            bool b1 = false;
            bool b2 = false;
            bool b3 = false;

            foreach (RayCastResult r_c in rayResults)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    if (Math.Abs(r_c.HitData.Location.Y - (_body.Position.Y - _body.HalfHeight)) <= 1.1f)
                        b1 = true;
                }
                // StaticGroup hits use the same 1.1 tolerance as stage blocks; a hit that matches
                // both tests simply sets the flag twice.
                if (r_c.HitObject as StaticGroup != null)
                {
                    if (Math.Abs(r_c.HitData.Location.Y - (_body.Position.Y - _body.HalfHeight)) <= 1.1f)
                        b1 = true;
                }

            }

            foreach (RayCastResult r_c in rayResults2)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    if (Math.Abs(r_c.HitData.Location.Y - (_body.Position.Y - _body.HalfHeight)) <= 1.1f)
                        b2 = true;
                }
                if (r_c.HitObject as StaticGroup != null)
                {
                    if (Math.Abs(r_c.HitData.Location.Y - (_body.Position.Y - _body.HalfHeight)) <= 1.1f)
                        b2 = true;
                }
            }

            foreach (RayCastResult r_c in rayResults3)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    if (Math.Abs(r_c.HitData.Location.Y - (_body.Position.Y - _body.HalfHeight)) <= 1.1f)
                        b3 = true;
                }
                if (r_c.HitObject as StaticGroup != null)
                {
                    if (Math.Abs(r_c.HitData.Location.Y - (_body.Position.Y - _body.HalfHeight)) <= 1.1f)
                        b3 = true;
                }
            }

            // One sample point on the floor is enough, which is why OnGround can be true on a
            // ledge where CompletelyOnGround is false.
            return b1 || b2 || b3;
        }

        /// <summary>
        /// Reports contact with stage geometry in two passes. The first scans the body's current
        /// collision pairs and returns true at once if the other side is an entity collidable whose
        /// Personal rule is not NoBroadPhase and whose entity is tagged with type StageBlock. Only
        /// if no such pair exists are three downward rays cast, from the front edge, the center and
        /// the back edge, each HalfHeight+2 long.
        /// </summary>
        public bool CollidingWithStageBlocks()
        {
            BEPUphysics.Space space = (BEPUphysics.Space)_body.Space;

            if (space == null)
                return false;

            Microsoft.Xna.Framework.Ray ray;

            #region Slopes
            if (r.CurrentIgnoredAxisISZ())
            {
                ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(_body.HalfWidth, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down * (1)));
            }
            else
            {
                ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, _body.HalfLength),
                (Microsoft.Xna.Framework.Vector3.Down * (1)));
            }
            #endregion

            Microsoft.Xna.Framework.Ray ray2;

            #region Slopes
            if (r.CurrentIgnoredAxisISZ())
            {
                ray2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(_body.HalfWidth, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down * (1)));
            }
            else
            {
                ray2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, 0, _body.HalfLength),
                (Microsoft.Xna.Framework.Vector3.Down * (1)));
            }
            #endregion

            Microsoft.Xna.Framework.Ray ray3;

            #region Slopes
            if (r.CurrentIgnoredAxisISZ())
            {
                ray3 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down * (1)));
            }
            else
            {
                ray3 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down * (1)));
            }
            #endregion

            List<RayCastResult> rayResults = new List<RayCastResult>();
            List<RayCastResult> rayResults2 = new List<RayCastResult>();
            List<RayCastResult> rayResults5 = new List<RayCastResult>();

            // Pairs come from the body's current broad-phase overlaps, so this first pass needs no
            // ray casts and ends the method as soon as a tagged stage block turns up.
            foreach (var p in _body.CollisionInformation.Pairs)
            {
                // A pair lists both participants; whichever of EntryA and EntryB is not this
                // body's collidable is the other object.
                BroadPhaseEntry entry = (p.BroadPhaseOverlap.EntryA != this._body.CollisionInformation) ?
                                p.BroadPhaseOverlap.EntryA : p.BroadPhaseOverlap.EntryB;
                Collidable otherCollidable = entry as Collidable;
                if (otherCollidable != null)
                {
                    BEPUphysics.Collidables.MobileCollidables.EntityCollidable col = otherCollidable as BEPUphysics.Collidables.MobileCollidables.EntityCollidable;

                    if (col != null && col.CollisionRules.Personal != BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase)
                        if (col.Entity.Tag as EntityTag != null &&
                        (col.Entity.Tag as EntityTag).Type == EntityTag.EntityType.StageBlock)
                        {
                            return true;
                        }
                }
            }

            // The rays are cast in front, center, back order, and their lists are checked in the
            // same order.
            space.RayCast(ray, _body.HalfHeight + 2f, rayResults);

            space.RayCast(ray3, _body.HalfHeight + 2f, rayResults5);

            space.RayCast(ray2, _body.HalfHeight + 2f, rayResults2);

            foreach (RayCastResult r_c in rayResults)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    BEPUphysics.Collidables.MobileCollidables.ConvexCollidable c = r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.ConvexCollidable;
                    // A StageBlock-group hit counts when it is a convex collidable whose rule is
                    // not NoBroadPhase and whose tag type, compared through ToString, is not
                    // "Teleporter". A convex hit with no EntityTag skips that comparison and
                    // returns true.
                    if (c != null && c.CollisionRules.Personal != BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase)
                        if (c != null)
                            if (c.Entity.Tag as EntityTag != null &&
                               (c.Entity.Tag as EntityTag).Type.ToString().Equals("Teleporter"))
                            { }
                            else
                                return true;

                }
            }
            foreach (RayCastResult r_c in rayResults5)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    BEPUphysics.Collidables.MobileCollidables.ConvexCollidable c = r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.ConvexCollidable;
                    if (c != null && c.CollisionRules.Personal != BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase)
                        if (c != null)
                            if (c.Entity.Tag as EntityTag != null &&
                               (c.Entity.Tag as EntityTag).Type.ToString().Equals("Teleporter"))
                            { }
                            else
                                return true;
                }
            }
            foreach (RayCastResult r_c in rayResults2)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    BEPUphysics.Collidables.MobileCollidables.ConvexCollidable c = r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.ConvexCollidable;
                    if (c != null && c.CollisionRules.Personal != BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase)
                        if (c != null)
                            if (c.Entity.Tag as EntityTag != null &&
                               (c.Entity.Tag as EntityTag).Type.ToString().Equals("Teleporter"))
                            { }
                            else
                                return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Snaps the enemy onto a surface below it and reports whether it did. Unlike the other
        /// probes it writes _body.Position, changing only Y, to the hit object's bounding-box top
        /// plus HalfHeight so the bottom face rests on that top. Spikes already in contact are
        /// handled first and return at once. After that, the front-edge, center and back-edge rays,
        /// each HalfHeight+2 long, are processed in that order, and each qualifying hit moves the
        /// body again, so the last qualifying hit sets the final height.
        /// </summary>
        public bool LandObject()
        {
            BEPUphysics.Space space = (BEPUphysics.Space)_body.Space;

            // Without a space no snapping happens and the body keeps its position.
            if (space == null)
                return false;

            Microsoft.Xna.Framework.Ray ray;

            #region Slopes
            if (r.CurrentIgnoredAxisISZ())
            {
                ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(_body.HalfWidth, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down * (1)));
            }
            else
            {
                ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, _body.HalfLength),
                (Microsoft.Xna.Framework.Vector3.Down * (1)));
            }
            #endregion

            Microsoft.Xna.Framework.Ray ray2;

            #region Slopes
            if (r.CurrentIgnoredAxisISZ())
            {
                ray2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(_body.HalfWidth, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down * (1)));
            }
            else
            {
                ray2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, 0, _body.HalfLength),
                (Microsoft.Xna.Framework.Vector3.Down * (1)));
            }
            #endregion

            Microsoft.Xna.Framework.Ray ray3;

            #region Slopes
            if (r.CurrentIgnoredAxisISZ())
            {
                ray3 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down * (1)));
            }
            else
            {
                ray3 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down * (1)));
            }
            #endregion

            List<RayCastResult> rayResults = new List<RayCastResult>();
            List<RayCastResult> rayResults2 = new List<RayCastResult>();
            List<RayCastResult> rayResults5 = new List<RayCastResult>();

            ////////////////First line
            foreach (var p in _body.CollisionInformation.Pairs)
            {
                BroadPhaseEntry entry = (p.BroadPhaseOverlap.EntryA != this._body.CollisionInformation) ?
                                p.BroadPhaseOverlap.EntryA : p.BroadPhaseOverlap.EntryB;
                Collidable otherCollidable = entry as Collidable;
                if (otherCollidable != null)
                {
                    BEPUphysics.Collidables.MobileCollidables.EntityCollidable col = otherCollidable as BEPUphysics.Collidables.MobileCollidables.EntityCollidable;
                    // A spike qualifies when Max.Y + HalfHeight - Position.Y < 3, which means its
                    // top lies less than 3 above the current feet height. Example: Position.Y 10
                    // and HalfHeight 2 give 10.5 + 2 - 10 = 2.5 for a top at 10.5, which qualifies
                    // and snaps the center to 12.5, while a top at 11.5 gives 3.5 and does not.
                    // Any top below the feet gives a negative value and also qualifies.
                    if (col != null && col.Entity.Tag as EntityTag != null &&
                        (col.Entity.Tag as EntityTag).Type == EntityTag.EntityType.Spike
                        && col.BoundingBox.Max.Y + _body.HalfHeight - _body.Position.Y < 3)
                    {
                        // For a RushCoil robot, a spike whose EntityTag owner is a ModelMesh with
                        // "specialblock_waterplane" in its name is passed over and the scan goes
                        // on; any other qualifying spike snaps the body and ends the method.
                        if (r as RushCoil != null &&
                            col.Entity.Tag != null &&
                            (col.Entity.Tag as EntityTag).Owner as ModelMesh != null &&
                            ((col.Entity.Tag as EntityTag).Owner as ModelMesh).Name.Contains("specialblock_waterplane"))
                        { }
                        else
                        {
                            // X and Z are kept, so the snap is purely vertical, and returning here
                            // skips the ray casts altogether.
                            _body.Position = new Vector3(_body.Position.X, col.BoundingBox.Max.Y + _body.HalfHeight, _body.Position.Z);
                            return true;
                        }
                    }
                }
            }
            ////////////////Second Line
            space.RayCast(ray, _body.HalfHeight + 2f, rayResults);

            // The center ray, ray3, fills rayResults2 and the back-edge ray, ray2, fills
            // rayResults5, so below b1 tracks the front edge, b3 the center and b2 the back edge.
            space.RayCast(ray3, _body.HalfHeight + 2f, rayResults2);

            space.RayCast(ray2, _body.HalfHeight + 2f, rayResults5);

            bool b1 = false;
            bool b2 = false;
            bool b3 = false;
            /////////////////Thirdline
            foreach (RayCastResult r_c in rayResults)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    // Stage blocks use the same under-3 rule as spikes. Each snap raises
                    // _body.Position.Y, so later hits are measured against the moved body.
                    if (r_c.HitObject.BoundingBox.Max.Y + _body.HalfHeight - _body.Position.Y < 3)
                    {
                        // The RushCoil exemptions for the water-plane mesh and the Teleporter tag
                        // apply only when r is a RushCoil; for any other robot, every StageBlock
                        // hit within range snaps unless its Personal rule is NoBroadPhase.
                        if (r as RushCoil != null &&
                            (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag != null &&
                            ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as ModelMesh != null &&
                            (((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as ModelMesh).Name.Contains("specialblock_waterplane")) { }
                        else
                            if (r as RushCoil != null &&
                            (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag != null &&
                            ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Type.ToString().Equals("Teleporter")) { }
                            else
                            {
                                // Objects whose Personal rule is NoBroadPhase are reached by the
                                // ray but never snap the body.
                                if (r_c.HitObject.CollisionRules.Personal != BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase)
                                {
                                    // Example: a block top at 7.5 with HalfHeight 2 places the
                                    // center at 9.5, leaving the bottom face exactly on 7.5.
                                    _body.Position = new Vector3(_body.Position.X, r_c.HitObject.BoundingBox.Max.Y + _body.HalfHeight, _body.Position.Z);
                                    b1 = true;
                                }
                            }
                    }

                }
                // StaticGroup hits get no under-3 height check, so any static group the ray
                // reaches sets the height from its bounding-box top. That top is the highest point
                // of the whole group, not the point under the ray.
                if (r_c.HitObject as StaticGroup != null)
                {
                    if (r as RushCoil != null && r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null && (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag != null &&
                        ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as ModelMesh != null &&
                        (((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as ModelMesh).Name.Contains("specialblock_waterplane")) { }
                    else
                        if (r as RushCoil != null && r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null && (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag != null &&
                        ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Type.ToString().Equals("Teleporter")) { }
                        else
                            if (r_c.HitObject.CollisionRules.Personal != BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase)
                            {
                                _body.Position = new Vector3(_body.Position.X, r_c.HitObject.BoundingBox.Max.Y + _body.HalfHeight, _body.Position.Z);
                                b1 = true;
                            }
                }
            }

            /////////////////Fourth Line
            foreach (RayCastResult r_c in rayResults2)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    if (r_c.HitObject.BoundingBox.Max.Y + _body.HalfHeight - _body.Position.Y < 3)
                    {
                        if (r as RushCoil != null &&
                            (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag != null &&
                            ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as ModelMesh != null &&
                            (((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as ModelMesh).Name.Contains("specialblock_waterplane")) { }
                        else
                            if (r as RushCoil != null &&
                            (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag != null &&
                            ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Type.ToString().Equals("Teleporter")) { }
                            else
                                if (r_c.HitObject.CollisionRules.Personal != BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase)
                                {
                                    _body.Position = new Vector3(_body.Position.X, r_c.HitObject.BoundingBox.Max.Y + _body.HalfHeight, _body.Position.Z);
                                    b3 = true;
                                }
                    }
                }
                if (r_c.HitObject as StaticGroup != null)
                {
                    if (r as RushCoil != null && r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null && (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag != null &&
                        ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as ModelMesh != null &&
                        (((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as ModelMesh).Name.Contains("specialblock_waterplane")) { }
                    else
                        if (r as RushCoil != null && r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null && (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag != null &&
                        ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Type.ToString().Equals("Teleporter")) { }
                        else
                            if (r_c.HitObject.CollisionRules.Personal != BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase)
                            {
                                _body.Position = new Vector3(_body.Position.X, r_c.HitObject.BoundingBox.Max.Y + _body.HalfHeight, _body.Position.Z);
                                b3 = true;
                            }
                }
            }

            /////////////////fifth line

            foreach (RayCastResult r_c in rayResults5)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    if (r_c.HitObject.BoundingBox.Max.Y + _body.HalfHeight - _body.Position.Y < 3)
                    {
                        if (r as RushCoil != null &&
                            (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag != null &&
                            ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as ModelMesh != null &&
                            (((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as ModelMesh).Name.Contains("specialblock_waterplane")) { }
                        else
                            if (r as RushCoil != null &&
                            (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag != null &&
                            ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Type.ToString().Equals("Teleporter")) { }
                            else
                                if (r_c.HitObject.CollisionRules.Personal != BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase)
                                {
                                    _body.Position = new Vector3(_body.Position.X, r_c.HitObject.BoundingBox.Max.Y + _body.HalfHeight, _body.Position.Z);
                                    b2 = true;
                                }
                    }
                }
                if (r_c.HitObject as StaticGroup != null)
                {
                    if (r as RushCoil != null && r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null && (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag != null &&
                        ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as ModelMesh != null &&
                        (((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as ModelMesh).Name.Contains("specialblock_waterplane")) { }
                    else
                        if (r as RushCoil != null && r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null && (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag != null &&
                        ((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Type.ToString().Equals("Teleporter")) { }
                        else
                            if (r_c.HitObject.CollisionRules.Personal != BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase)
                            {
                                _body.Position = new Vector3(_body.Position.X, r_c.HitObject.BoundingBox.Max.Y + _body.HalfHeight, _body.Position.Z);
                                b2 = true;
                            }
                }
            }

            // True if any sample point caused a snap; by then the body may have been moved several
            // times.
            return (b1 || b2 || b3);
        }

        /// <summary>
        /// Detects standing on a player. Two edge rays, each HalfHeight+1 long, look for
        /// Player-group entity collidables not owned by this robot whose contact Y lies within 1.1
        /// of the feet height, Position.Y - HalfHeight.
        /// </summary>
        public bool OnPlayer()
        {
            BEPUphysics.Space space = (BEPUphysics.Space)_body.Space;

            if (space == null)
                return false;

            Microsoft.Xna.Framework.Ray ray;

            #region Slopes
            if (r.CurrentIgnoredAxisISZ())
            {
                ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(_body.HalfWidth, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            else
            {
                ray = new Microsoft.Xna.Framework.Ray(this._body.Position + new Vector3(0, 0, _body.HalfLength),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            #endregion

            Microsoft.Xna.Framework.Ray ray2;

            #region Slopes
            if (r.CurrentIgnoredAxisISZ())
            {
                ray2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(_body.HalfWidth, 0, 0),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            else
            {
                ray2 = new Microsoft.Xna.Framework.Ray(this._body.Position - new Vector3(0, 0, _body.HalfLength),
                (Microsoft.Xna.Framework.Vector3.Down));
            }
            #endregion

            List<RayCastResult> rayResults = new List<RayCastResult>();
            List<RayCastResult> rayResults2 = new List<RayCastResult>();

            // The reach ends one unit below the feet, so with the 1.1 tolerance below, any Player
            // hit the ray can reach passes the distance test.
            space.RayCast(ray, _body.HalfHeight + 1, rayResults);

            space.RayCast(ray2, _body.HalfHeight + 1, rayResults2);

            bool b1 = false;
            bool b2 = false;

            foreach (RayCastResult r_c in rayResults)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                {
                    // The owner test drops hits whose EntityTag owner equals this robot, so its
                    // own body is never treated as a player underneath.
                    if (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null && !((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner.Equals(r)
                        && Math.Abs(r_c.HitData.Location.Y - (_body.Position.Y - _body.HalfHeight)) <= 1.1f)
                    {
                        b1 = true;
                    }
                }
            }

            foreach (RayCastResult r_c in rayResults2)
            {
                if (r_c.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                {
                    if (r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable != null && !((r_c.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner.Equals(r) &&
                        Math.Abs(r_c.HitData.Location.Y - (_body.Position.Y - _body.HalfHeight)) <= 1.1f)
                    {
                        b2 = true;
                    }
                }
            }

            return b1 || b2;
        }

        /// <summary>
        /// Starts a jump by setting the vertical velocity to jumpPower while keeping X and Z.
        /// Without overwrite it needs OnGround; with overwrite the ground check is skipped.
        /// Example: velocity (3, 4, 0) and jumpPower 20 give (3, 20, 0) and true.
        /// </summary>
        public bool Jump(float jumpPower, bool overwrite = false)
        {
            // OnGround runs first, so when the body has no space Jump returns false unless
            // overwrite is set.
            if (!OnGround() && !overwrite)
                return false;
            // Only the current Y velocity is checked: anything of 10 or below, including falling,
            // allows the jump, while velocity (3, 12, 0) returns false even with overwrite, so
            // calls during a fast ascent do not relaunch it.
            if (_body.LinearVelocity.Y > 10)
                return false;
            // The vertical component is replaced rather than added to, so a jump from a fall
            // starts at exactly jumpPower.
            _body.LinearVelocity = new Vector3(_body.LinearVelocity.X, jumpPower, _body.LinearVelocity.Z);
            return true;
        }
    }
}
