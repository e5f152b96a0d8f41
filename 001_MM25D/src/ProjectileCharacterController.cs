/*
 * Probes the world around a projectile's physics box with short BEPUphysics ray casts and answers
 * whether it touches a ceiling, a wall ahead or behind, or ground under one or both edges. The
 * Robot passed in picks the probe axes: its CurrentIgnoredAxisISZ result decides whether the edges
 * lie along X or Z, and the camera's Right vector for it gives the horizontal direction. Every
 * probe casts a pair of rays and scans each result list in turn. Some hits also act on the
 * projectile, by setting Terminate or calling hitInvincible. Several probes write the bounding box
 * of the block they hit into LastMesh, so the caller should read that field right after the probe
 * that set it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BEPUphysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.PositionUpdating;
using BEPUphysics.Entities;

namespace MM25D
{
    /// <summary>
    /// Wraps one projectile's box body together with its sprite object and its Robot; it holds no
    /// state between probes except LastMesh.
    /// </summary>
    public class ProjectileCharacterController
    {
        Box _body;
        Projectile _spriteObject;
        Robot r;

        /// <summary>
        /// Switches the body to continuous position updating so that a fast shot is swept between
        /// frames rather than stepping through thin blocks.
        /// </summary>
        public ProjectileCharacterController(Box box, Projectile so, Robot r)
        {
            _body = box;
            _body.PositionUpdateMode = PositionUpdateMode.Continuous;
            _spriteObject = so;
            this.r = r;
        }
        /// <summary>
        /// Bounding box of the last hit block that HitCeiling, HitWall, HitBackWall or OnGround
        /// recorded; a probe that finds nothing leaves the earlier value in place.
        /// </summary>
        public BoundingBox LastMesh;
        /// <summary>
        /// Casts two upward rays from points set 1 unit in from each end of the body, along X when
        /// the ignored axis is Z and along Z otherwise. A Door hit ends the projectile and returns
        /// true at once. A convex StageBlock also returns true at once, unless its owner's name
        /// marks it as a teleporter destination or an invisible wall. Non-convex StageBlock hits
        /// and static geometry only set a flag, and the scan goes on.
        /// </summary>
        public bool HitCeiling()
        {
            // A body that is not in a Space cannot be probed, so the method reports no contact.
            Space physicsSpace = (Space)_body.Space;
            if (physicsSpace == null)
                return false;
            Ray rayDown, rayDown2;
            if (r.CurrentIgnoredAxisISZ())
            {
                rayDown = new Ray(_body.Position + new Vector3(_body.HalfWidth - 1, 0, 0), Vector3.Up);
                rayDown2 = new Ray(_body.Position - new Vector3(_body.HalfWidth - 1, 0, 0), Vector3.Up);
            }
            else
            {
                rayDown = new Ray(_body.Position + new Vector3(0, 0, _body.HalfLength - 1), Vector3.Up);
                rayDown2 = new Ray(_body.Position - new Vector3(0, 0, _body.HalfLength - 1), Vector3.Up);
            }
            List<RayCastResult> result = new List<RayCastResult>();
            List<RayCastResult> result2 = new List<RayCastResult>();
            // A length of HalfHeight + 1 reaches 1 unit beyond the top face. With HalfHeight 8 the
            // ray runs 9 units from the centre, 8 to the face plus 1 of slack.
            physicsSpace.RayCast(rayDown, _body.HalfHeight + 1, result);
            physicsSpace.RayCast(rayDown2, _body.HalfHeight + 1, result2);
            bool hitWorld = false;
            bool hitWorld2 = false;
            foreach (RayCastResult res in result)
            {
                if (res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                {
                    _spriteObject.Terminate = true;
                    return true;
                }
                else if (res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                    res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                {
                    BEPUphysics.Collidables.MobileCollidables.ConvexCollidable o = res.HitObject as BEPUphysics.Collidables.MobileCollidables.ConvexCollidable;
                    if (o != null)
                    {
                        if (o.Entity != null && o.Entity.Tag != null && o.Entity.Tag is EntityTag)
                        {
                            EntityTag tag = o.Entity.Tag as EntityTag;
                            if (tag.Owner is MeshObject)
                            {
                                MeshObject mesh = tag.Owner as MeshObject;
                                // Named pass-through blocks are skipped, so the projectile is not
                                // stopped by them.
                                if (mesh.UniqueName.Contains("destination_teleporter") || mesh.UniqueName.Contains("invisiblewall"))
                                {
                                    continue;
                                }
                            }
                        }
                        LastMesh = res.HitObject.BoundingBox;
                        return true;
                    }
                    // Only reached when the hit is not a ConvexCollidable. The box is still
                    // recorded, but the method does not return early here.
                    LastMesh = res.HitObject.BoundingBox;
                    hitWorld = true;
                }
                else if (res.HitObject is BEPUphysics.Collidables.StaticGroup)
                {
                    hitWorld = true;
                }
            }
            // Same test for the second ray. A convex block or a Door in this list still returns
            // early, even if the first list only set a flag.
            foreach (RayCastResult res in result2)
            {
                if (res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                {
                    _spriteObject.Terminate = true;
                    return true;
                }
                else if (res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                    res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                {
                    BEPUphysics.Collidables.MobileCollidables.ConvexCollidable o = res.HitObject as BEPUphysics.Collidables.MobileCollidables.ConvexCollidable;
                    if (o != null)
                    {
                        if (o.Entity != null && o.Entity.Tag != null && o.Entity.Tag is EntityTag)
                        {
                            EntityTag tag = o.Entity.Tag as EntityTag;
                            if (tag.Owner is MeshObject)
                            {
                                MeshObject mesh = tag.Owner as MeshObject;
                                if (mesh.UniqueName.Contains("destination_teleporter") || mesh.UniqueName.Contains("invisiblewall"))
                                {
                                    continue;
                                }
                            }
                        }
                        LastMesh = res.HitObject.BoundingBox;
                        return true;
                    }
                    LastMesh = res.HitObject.BoundingBox;
                    hitWorld2 = true;
                }
                else if (res.HitObject is BEPUphysics.Collidables.StaticGroup)
                {
                    hitWorld2 = true;
                }
            }
            return hitWorld || hitWorld2;
        }

        /// <summary>
        /// Sends two horizontal rays along the camera's right axis, or along its negative when the
        /// given direction has a negative X or Z. The first hit that counts returns true: a Door, a
        /// StageBlock, or any StaticGroup. A Door hit in the first list ends the projectile, while
        /// one in the second list calls hitInvincible instead. Teleporter and invisible-wall blocks
        /// are marked to skip the broad phase against this projectile and are passed over.
        /// </summary>
        public bool HitWall(Vector3 direction)
        {
            Space physicsSpace = (Space)_body.Space;
            if (physicsSpace == null)
                return false;
            Ray rayDown, rayDown2;
            // The sign test checks X and Z together, so a negative value on either axis turns the
            // probe toward -Right.
            if (direction.X < 0 || direction.Z < 0)
            {
                // The two origins sit above and below the centre. With HalfHeight 8 the upper one
                // is at +3 (8/2 - 1) and the lower one at -5 (-(8/2 + 1)), so together they cover
                // most of the body's height.
                rayDown = new Ray(_body.Position + new Vector3(0, _body.HalfHeight / 2 - 1, 0), -MM25DGame.Instance.Camera.Right(r));
                rayDown2 = new Ray(_body.Position - new Vector3(0, _body.HalfHeight / 2 + 1, 0), -MM25DGame.Instance.Camera.Right(r));
            }
            else
            {
                rayDown = new Ray(_body.Position + new Vector3(0, _body.HalfHeight / 2 - 1, 0), MM25DGame.Instance.Camera.Right(r));
                rayDown2 = new Ray(_body.Position - new Vector3(0, _body.HalfHeight / 2 + 1, 0), MM25DGame.Instance.Camera.Right(r));
            }
            List<RayCastResult> result = new List<RayCastResult>();
            List<RayCastResult> result2 = new List<RayCastResult>();
            // The length is HalfWidth + 1, so the ray reaches just past the side face, as the
            // vertical probes do with HalfHeight.
            physicsSpace.RayCast(rayDown, _body.HalfWidth + 1, result);
            physicsSpace.RayCast(rayDown2, _body.HalfWidth + 1, result2);
            foreach (RayCastResult res in result)
            {
                if (res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                {
                    _spriteObject.Terminate = true;
                    return true;
                }
                else if (res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    BEPUphysics.Collidables.MobileCollidables.ConvexCollidable o = res.HitObject as BEPUphysics.Collidables.MobileCollidables.ConvexCollidable;
                    if (o != null)
                    {
                        if (o.Entity != null && o.Entity.Tag != null && o.Entity.Tag is EntityTag)
                        {
                            EntityTag tag = o.Entity.Tag as EntityTag;
                            if (tag.Owner is MeshObject)
                            {
                                MeshObject mesh = tag.Owner as MeshObject;
                                if (mesh.UniqueName.Contains("destination_teleporter") || mesh.UniqueName.Contains("invisiblewall"))
                                {
                                    // Removing any earlier entry for this projectile's own rules
                                    // before adding one keeps exactly one entry for it, the
                                    // NoBroadPhase rule, so repeated probes do not pile up
                                    // entries and the block stops reaching the broad phase against
                                    // this shot.
                                    mesh.Body.CollisionInformation.CollisionRules.Specific.Remove(_body.CollisionInformation.CollisionRules);
                                    mesh.Body.CollisionInformation.CollisionRules.Specific.Add(_body.CollisionInformation.CollisionRules, BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase);
                                    continue;
                                }
                            }
                        }
                        LastMesh = res.HitObject.BoundingBox;
                        return true;
                    }
                    else if (res.HitObject is BEPUphysics.Collidables.StaticGroup)
                    {
                        return true;
                    }
                }
                else if (res.HitObject is BEPUphysics.Collidables.StaticGroup)
                {
                    return true;
                }
            }

            foreach (RayCastResult res in result2)
            {
                if (res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                {
                    // A Door found by the lower ray does not set Terminate; it calls hitInvincible
                    // on the sprite object instead.
                    _spriteObject.hitInvincible();
                    return true;
                }
                else if (res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    BEPUphysics.Collidables.MobileCollidables.ConvexCollidable o = res.HitObject as BEPUphysics.Collidables.MobileCollidables.ConvexCollidable;
                    if (o != null)
                    {
                        if (o.Entity != null && o.Entity.Tag != null && o.Entity.Tag is EntityTag)
                        {
                            EntityTag tag = o.Entity.Tag as EntityTag;
                            if (tag.Owner is MeshObject)
                            {
                                MeshObject mesh = tag.Owner as MeshObject;
                                if (mesh.UniqueName.Contains("destination_teleporter") || mesh.UniqueName.Contains("invisiblewall"))
                                {
                                    // Same broad-phase exclusion as in the first loop, for a
                                    // pass-through block found by the lower ray.
                                    mesh.Body.CollisionInformation.CollisionRules.Specific.Remove(_body.CollisionInformation.CollisionRules);
                                    mesh.Body.CollisionInformation.CollisionRules.Specific.Add(_body.CollisionInformation.CollisionRules, BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase);
                                    continue;
                                }
                            }
                        }
                        LastMesh = res.HitObject.BoundingBox;
                        return true;
                    }
                    else if (res.HitObject is BEPUphysics.Collidables.StaticGroup)
                    {
                        return true;
                    }
                }
                else if (res.HitObject is BEPUphysics.Collidables.StaticGroup)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Wall probe whose direction comes from the sprite's MirrorHz flag rather than from a
        /// movement vector: unmirrored it casts along camera Right, mirrored along -Right.
        /// StageBlock and Door hits record LastMesh and return true. Static geometry returns true
        /// without recording. Nothing here changes the projectile or filters pass-through blocks by
        /// name.
        /// </summary>
        public bool HitBackWall()
        {
            Space physicsSpace = (Space)_body.Space;
            if (physicsSpace == null)
                return false;
            Ray rayDown, rayDown2;
            if (!_spriteObject.MirrorHz)
            {
                rayDown = new Ray(_body.Position + new Vector3(0, _body.HalfHeight / 2 - 1, 0), MM25DGame.Instance.Camera.Right(r));
                rayDown2 = new Ray(_body.Position - new Vector3(0, _body.HalfHeight / 2 + 1, 0), MM25DGame.Instance.Camera.Right(r));
            }
            else
            {
                rayDown = new Ray(_body.Position + new Vector3(0, _body.HalfHeight / 2 - 1, 0), -MM25DGame.Instance.Camera.Right(r));
                rayDown2 = new Ray(_body.Position - new Vector3(0, _body.HalfHeight / 2 + 1, 0), -MM25DGame.Instance.Camera.Right(r));
            }
            List<RayCastResult> result = new List<RayCastResult>();
            List<RayCastResult> result2 = new List<RayCastResult>();
            // Ray origins and length match HitWall, so both probes see the same band of height.
            physicsSpace.RayCast(rayDown, _body.HalfWidth + 1, result);
            physicsSpace.RayCast(rayDown2, _body.HalfWidth + 1, result2);
            foreach (RayCastResult res in result)
            {
                if (res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                    res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                {
                    LastMesh = res.HitObject.BoundingBox;
                    return true;
                }
                else if (res.HitObject is BEPUphysics.Collidables.StaticGroup)
                {
                    return true;
                }
            }

            foreach (RayCastResult res in result2)
            {
                if (res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                    res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                {
                    LastMesh = res.HitObject.BoundingBox;
                    return true;
                }
                else if (res.HitObject is BEPUphysics.Collidables.StaticGroup)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Predicate that accepts only broad-phase entries in the StageBlock or Door collision
        /// groups and rejects all others.
        /// </summary>
        private bool FilterStatic(BEPUphysics.BroadPhaseEntries.BroadPhaseEntry entry)
        {
            if (entry.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                    entry.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                return true;
            return false;
        }

        /// <summary>
        /// Reports true only when both edges stand on something. Unlike OnGround, the rays start
        /// exactly at the body's ends with no 1-unit inset, so a body hanging over a ledge by any
        /// amount returns false. It has no side effects and leaves LastMesh alone.
        /// </summary>
        public bool CompletelyOnGround()
        {
            Space physicsSpace = (Space)_body.Space;
            if (physicsSpace == null)
                return false;
            Ray rayDown, rayDown2;
            if (r.CurrentIgnoredAxisISZ())
            {
               
                rayDown = new Ray(_body.Position + new Vector3(_body.HalfWidth, 0, 0), Vector3.Down);
                rayDown2 = new Ray(_body.Position - new Vector3(_body.HalfWidth, 0, 0), Vector3.Down);
            }
            else
            {
               
                // When the ignored axis is not Z, the edges are taken along Z with HalfLength,
                // mirroring the X case above.
                rayDown = new Ray(_body.Position + new Vector3(0,0, _body.HalfLength), Vector3.Down);
                rayDown2 = new Ray(_body.Position - new Vector3(0,0,  _body.HalfLength), Vector3.Down);
            }
            List<RayCastResult> result = new List<RayCastResult>();
            List<RayCastResult> result2 = new List<RayCastResult>();
            // HalfHeight + 1 reaches 1 unit below the bottom face, so a body resting directly on a
            // block is counted as touching it.
            physicsSpace.RayCast(rayDown, _body.HalfHeight + 1, result);
            physicsSpace.RayCast(rayDown2, _body.HalfHeight + 1, result2);
            bool hitWorld1 = false;
            bool hitWorld2 = false;
            
            foreach (RayCastResult res in result)
            {
                if (res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                    res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                {
                    hitWorld1 = true;
                }
                else if (res.HitObject is BEPUphysics.Collidables.StaticGroup)
                {
                    hitWorld1 = true;
                }
            }
            foreach (RayCastResult res in result2)
            {
                if (res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                    res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                {
                    hitWorld2 = true;
                }
                else if (res.HitObject is BEPUphysics.Collidables.StaticGroup)
                {
                    hitWorld2 = true;
                }
            }
            // Needs both rays to hit, where OnGround needs only one.
            return hitWorld1 && hitWorld2;
        }

        /// <summary>
        /// Casts two downward rays from points 1 unit inside each end and reports true if either
        /// ray touches a Door, a StageBlock, a QuickSandEnemies body or static geometry. A Door hit
        /// calls hitInvincible and returns at once. The other hits set flags, and StageBlock and
        /// QuickSandEnemies hits also record LastMesh. Jump calls this method too, so its side
        /// effects run on every jump attempt.
        /// </summary>
        public bool OnGround()
        {
            Space physicsSpace = (Space)_body.Space;
            if (physicsSpace == null)
                return false;
            Ray rayDown,rayDown2;
            if (r.CurrentIgnoredAxisISZ())
            {
                rayDown = new Ray(_body.Position + new Vector3(_body.HalfWidth - 1, 0, 0), Vector3.Down);
                rayDown2 = new Ray(_body.Position - new Vector3(_body.HalfWidth - 1, 0, 0), Vector3.Down);
            }
            else
            {
                rayDown = new Ray(_body.Position + new Vector3(0, 0, _body.HalfLength - 1), Vector3.Down);
                rayDown2 = new Ray(_body.Position - new Vector3(0, 0, _body.HalfLength - 1), Vector3.Down);
            }
            List<RayCastResult> result = new List<RayCastResult>();
            List<RayCastResult> result2 = new List<RayCastResult>();
            physicsSpace.RayCast(rayDown, _body.HalfHeight + 1, result);
            physicsSpace.RayCast(rayDown2, _body.HalfHeight + 1, result2);
            bool hitWorld = false;
            bool hitWorld2 = false;
            foreach (RayCastResult res in result)
            {
                // Hits whose own Personal rule is NoBroadPhase are ignored entirely. This checks
                // the hit object's Personal rule, not the Specific per-pair entries that HitWall
                // adds.
                if (res.HitObject.CollisionRules.Personal != BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase)
                {
                    if (res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                    {
                        _spriteObject.hitInvincible();
                        return true;
                    }
                    else if (res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                    res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.QuickSandEnemies)
                    {
                        LastMesh = res.HitObject.BoundingBox;
                        hitWorld = true;
                    }
                    else if (res.HitObject is BEPUphysics.Collidables.StaticGroup)
                    {
                        hitWorld = true;
                    }
                }
            }
            foreach (RayCastResult res in result2)
            {
                if (res.HitObject.CollisionRules.Personal != BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase)
                {
                    if (res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                    {
                        _spriteObject.hitInvincible();
                        return true;
                    }
                    else if (res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                    res.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.QuickSandEnemies)
                    {
                        LastMesh = res.HitObject.BoundingBox;
                        hitWorld2 = true;
                    }
                    else if (res.HitObject is BEPUphysics.Collidables.StaticGroup)
                    {
                        hitWorld2 = true;
                    }
                }
            }
            // One edge on a surface is enough. CompletelyOnGround is the version that requires
            // both edges.
            return hitWorld || hitWorld2;
        }

        /// <summary>
        /// Replaces only the vertical velocity with jumpPower and keeps the current X and Z
        /// velocity. When the body is off the ground and overwrite is false, the call does nothing.
        /// </summary>
        public void Jump(float jumpPower, bool overwrite = false)
        {
 
                // OnGround is evaluated first, so its ray casts and its side effects on LastMesh
                // and hitInvincible happen even when overwrite is true.
                if (!OnGround() && !overwrite)
                    return;

            _body.LinearVelocity = new Vector3(_body.LinearVelocity.X, jumpPower, _body.LinearVelocity.Z);
        }
    }
}
