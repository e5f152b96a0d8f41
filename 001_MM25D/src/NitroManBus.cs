/*
 * Implements a vehicle that ignores all damage, drives left at a fixed speed and removes itself
 * after leaving the camera view. It uses two boxes: a large body that carries the sprite, the
 * Z-plane joint and a BigBubble tag, and a small head. Each frame the head is moved to the body's
 * left and damages any overlapping player, unless that player's ProtoMan body is standing on the
 * vehicle body.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MM25DContentLibBase;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using static MM25D.CollisionDefinitions;
using MM25D;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables;


namespace MM25D
{
    public class NitroManBus : Robot
    {
        /// <summary>
        /// The sprite and joint ride on _body. _head deals contact damage and is kept 15 units to
        /// the left of _body.
        /// </summary>
        private Box _body;
        private Box _head;

        /// <summary>
        /// Milliseconds since spawn, used only for the off-screen removal delay.
        /// </summary>
        float elapsedtime = 0;

        public NitroManBus()
        {
            _className = "NitroManBus";
            _life = 2;
        }

        public void SetDirection(Vector3 dir)
        {
            // Scales by speedPlayer and flattens to the current plane, dropping X in DEPTH
            // orientation and Z otherwise. For example, Left * 90 with a speedPlayer of 1 gives
            // (-90, 0, 0) outside DEPTH.
            Vector3 dirVect = new Vector3(dir.X, dir.Y, dir.Z) * Globals.speedPlayer;

            if (GetOrientation() == Orientation.DEPTH)
            {
                dirVect.X = 0;
                _body.LinearVelocity = dirVect;
            }
            else
            {
                dirVect.Z = 0;
                _body.LinearVelocity = dirVect;
            }
        }

        public override float TakeDamage(damageID did, float damage)
        {
            // Always returns 0, so weapons never reduce its life.
            return 0;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            _body = new Box(parameters.Position, 40, 25, 20);
            _head = new Box(parameters.Position, 5, 15, 20);
            // Only the head is checked for player contact in Update; the body's group and tag set
            // it apart from ordinary enemies.
            _body.CollisionInformation.CollisionRules.Group = CollisionGroups.Bubble;
            _head.CollisionInformation.CollisionRules.Group = CollisionGroups.NABSEnemies;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.BigBubble;
            _body.Tag = tag;
            UniqueName = parameters.UniqueName;

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -10;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets["NitroManTruck"];
            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);

            // Only the body gets the Z-plane joint; the head is positioned by hand in each Update.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.PhysicsSystem.Add(_head);

            MM25DGame.Instance.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            elapsedtime += gameTime.ElapsedGameTime.Milliseconds;

            _head.Position = _body.Position + new Vector3(-15, 0, 0);
            base.Update(gameTime);

            // The velocity is assigned outright every frame, so the speed stays constant and
            // vertical velocity is reset to 0.
            SetDirection(Vector3.Left * 90);

            // Removal needs both conditions: the centre is outside the camera frustum and at least
            // 1000 ms have passed since spawn. A bus spawned off-screen therefore gets a second to
            // drive into view.
            if (MM25DGame.Instance.Camera.BoundingFrustum.Contains(_sprite.Body.Position) == ContainmentType.Disjoint && elapsedtime>=1000)
            {
                Remove();
            }

            foreach (CollidablePairHandler pair in _head.CollisionInformation.Pairs)
            {
                // obj is EntryA when EntryA is the body's collidable, otherwise EntryB; obj2 is
                // the other entry. Both tags are compared below, so a match does not depend on
                // which entry holds the player.
                Collidable obj = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB) as Collidable;

                Collidable obj2 = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable;

                EntityCollidable collidableObj = obj as EntityCollidable;

                EntityCollidable collidableObj2 = obj2 as EntityCollidable;

                if (pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionGroups.Player) ||
                    pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionGroups.Player))
                {
                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {
                        if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(collidableObj2.Entity.Tag) ||
                            MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(collidableObj.Entity.Tag))
                        {
                            ProtoMan protoMan = MM25DGame.Instance.Players[i].Robot as ProtoMan;
                            // A player supported by the vehicle body is skipped. Any other
                            // matching player takes 4 NOMBRELLAN damage on every frame the overlap
                            // persists.
                            if (protoMan.NewBody.SupportFinder.SupportData != null &&
                                protoMan.NewBody.SupportFinder.SupportData.Value.Entity != null &&
                                protoMan.NewBody.SupportFinder.SupportData.Value.Entity.Equals(_body))
                            {
                                continue;
                            }
                            MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID.NOMBRELLAN, 4);
                        }
                    }

                }

            }
        }

        public override void Kill()
        {
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }

        public override void Remove()
        {
            // The Contains check keeps the head from being removed from the physics space twice.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_head))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(_head);
            }
            base.Remove();
        }
    }
}
