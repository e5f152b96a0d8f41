/*
 * An axis-aligned trigger volume that watches the physics space for overlapping entities and fires
 * its configured triggers. The constructor builds a box body in the Triggers collision group with
 * narrow-phase updates off, tags the body back to this object, and registers both the body and the
 * component. While enabled, each Update walks every trigger's triggering bodies and counts the
 * pair partners whose tag type matches. Once the count reaches the minimum, it activates the
 * target, or deactivates it for inverse triggers, and spends one of TimesTriggered.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;

namespace MM25D
{
    public class TriggerObject : DrawableGameComponent, IActivatable
    {
        private bool _enabled = true;
        Box _body;
        MM25DContentLibBase.TriggerObjectParameters _parameters;
        /// <summary>
        /// Returns a new list holding the same Trigger entries, so callers can iterate it and
        /// assign targets without holding _parameters.Triggers itself.
        /// </summary>
        public List<MM25DContentLibBase.Trigger> ToActivate()
        {
            List<MM25DContentLibBase.Trigger> tri = new List<MM25DContentLibBase.Trigger>();
            foreach (MM25DContentLibBase.Trigger t in _parameters.Triggers) tri.Add(t);
            return tri;
        }
        public void SetActivatable(MM25DContentLibBase.Trigger t, IActivatable iact)
        {
            // t must be one of this object's triggers; its slot is found by IndexOf and its Target
            // is replaced.
            _parameters.Triggers[_parameters.Triggers.IndexOf(t)].Target = iact;
        }
        public string UniqueName
        {
            get { return _parameters.Name; }
        }

        public bool IsActive()
        {
            return _enabled;
        }
        public Box Body
        {
            get { return _body; }
        }
        public TriggerObject(MM25DContentLibBase.TriggerObjectParameters parameters) : base(MM25DGame.Instance)
        {
            _parameters = parameters;
            //get the bounding box
            BoundingBox b = new BoundingBox(parameters.BBoxPosition - (parameters.BBoxSize / 2), parameters.BBoxPosition + (parameters.BBoxSize / 2));
            //vacuum up its max min and position in center
            Vector3 center = b.Max - (b.Max - b.Min) / 2;
            // With BBoxPosition (0,2,0) and BBoxSize (4,2,2), Min is (-2,1,-1) and Max is (2,3,1),
            // giving center (0,2,0) and a 4x2x2 box.
            Vector3 width = b.Max - b.Min;
            _body = new Box(center, width.X, width.Y, width.Z);
            // NoNarrowPhaseUpdate keeps broad-phase pairs but skips contact generation, so
            // overlapping entities show up in CollisionInformation.Pairs, which Update reads.
            _body.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoNarrowPhaseUpdate;
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Triggers;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            EntityTag tag = new EntityTag();
            tag.Type = EntityTag.EntityType.TriggerBlock;
            tag.Owner = this;
            _body.Tag = tag;
            MM25DGame.Instance.Components.Add(this);

        }

        /// <summary>
        /// Fires triggers directly, ignoring overlap, the enabled flag and TimesTriggered. Each
        /// target gets one DoActivate per entry in TriggeringBodies, and the loop stops at the
        /// first trigger with no target.
        /// </summary>
        public void ActivateTarget()
        {
            foreach (MM25DContentLibBase.Trigger t in _parameters.Triggers)
            {
                if (t.Target == null)
                    break;
                IActivatable act = (IActivatable)t.Target;
                foreach (MM25DContentLibBase.TriggeringBody body in t.TriggeringBodies)
                    act.DoActivate(this);
            }
        }

        public void DoActivate(object sender) { _enabled = true; }
        public void DoDeactivate(object sender) { _enabled = false; }


        public void Reset()
        {
           
            // The body is removed and re-added only if it is still in the space, so a body taken
            // out by Destroy stays out.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_body))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(_body);
                MM25DGame.Instance.PhysicsSystem.Add(_body);
            }
            _enabled = _parameters.Enabled;
            foreach (MM25DContentLibBase.Trigger t in _parameters.Triggers)
                t.TimesTriggered = _parameters.Triggers[_parameters.Triggers.IndexOf(t)].TimesThatCanBeTriggered;
        }
        // Update might be an expensive call...
        public override void Update(GameTime gameTime)
        {
            // DoDeactivate stops all processing here, and so does Reset when Enabled is false in
            // the parameters.
            if (!_enabled)
                return;

            foreach (MM25DContentLibBase.Trigger t in _parameters.Triggers)
            {
                // A trigger without a target ends the whole pass, and triggers after it are not
                // checked. Only one named Sphinx1 continues, with act left null.
                if (t.Target == null && t.TargetName!="Sphinx1")
                    break;
                IActivatable act = null;
                if (t.Target!=null)
                    act = (IActivatable)t.Target;
                foreach (MM25DContentLibBase.TriggeringBody body in t.TriggeringBodies)
                {
                    // collisions adds up across this body's pairs, and the threshold check below
                    // runs after each pair. A trigger can therefore fire partway through the pairs
                    // and again on later ones while TimesTriggered allows.
                    int collisions = 0;
                    // for each contact template in our body, look at which entities overlap it...
                    foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler handler in _body.CollisionInformation.Pairs)
                    {
                        // A pair holds this box and one other collidable. The side that isn't this
                        // box is taken, and only entity collidables go on.
                        BEPUphysics.Collidables.MobileCollidables.EntityCollidable collidable2 = ((handler).BroadPhaseOverlap.EntryA == _body.CollisionInformation ? (handler).BroadPhaseOverlap.EntryB : (handler).BroadPhaseOverlap.EntryA) as BEPUphysics.Collidables.MobileCollidables.EntityCollidable;
                        if (collidable2 != null)
                        {
                            EntityTag tag = collidable2.Entity.Tag as EntityTag;
                            // BodyType is compared with the numeric value of the tag's EntityType,
                            // and entities no longer in a physics space are not counted.
                            if (tag != null && (int)tag.Type == body.BodyType)
                                if (collidable2.Entity.Space != null)
                                {
                                    if (tag.Type == EntityTag.EntityType.PlayerRobot)
                                    {
                                        if ((collidable2.Entity.Tag as EntityTag).Owner is ProtoMan)
                                        {
                                            Robot player = ((collidable2.Entity.Tag as EntityTag).Owner as Robot);
                                            // These owners jump to the next pair without counting
                                            // and without reaching the threshold check.
                                            if (player is Enker || player is Ballade || player is Punk)
                                                continue;
                                            EnemyStates state = ((collidable2.Entity.Tag as EntityTag).Owner as ProtoMan).State;

                                            // For this owner, a missing target or a camera switch,
                                            // section switch, player rotation, door or dynamic
                                            // mesh counts in any state. Other targets count only
                                            // when the owner is outside the three teleport states.
                                            if (act == null || act is CameraSwitch || act is SectionSwitch
                                                || act is MM25D.StageObjects.PlayersRotate || act is MM25D.StageObjects.Door || act is DynamicMeshObject )
                                                collisions++;
                                            else
                                            {

                                                if (state != EnemyStates.PreTeleport && state != EnemyStates.Teleport && state != EnemyStates.TeleportL)
                                                    collisions++;
                                            }
                                        }
                                        else
                                            collisions++;
                                    }
                                    else
                                        collisions++;
                                }
                                // This check sits outside the tag test, so with a MinCollisions of
                                // zero or below any entity pair passes.
                                if (collisions >= body.MinCollisions)
                                {
                                    // Non-inverse triggers take this branch; an inverse one takes
                                    // the else branch and deactivates its target instead.
                                    if (!t.Inverse && t.TimesTriggered >= 0)
                                    {

                                        // A Sphinx1 trigger activates the first component named
                                        // Sphinx10 with a null sender and spends one count.
                                        // Because act is null, the generic activation below is
                                        // skipped.
                                        if (t.TargetName.Equals("Sphinx1"))
                                        {
                                            if (t.TimesTriggered > 0)
                                            {
                                                t.TimesTriggered--;
                                                foreach (GameComponent c in MM25DGame.Instance.Components)
                                                {
                                                    if (c is IActivatable)
                                                    {
                                                        IActivatable act2 = (c as IActivatable);
                                                        if (act2.UniqueName.Equals("Sphinx10"))
                                                        {
                                                            act2.DoActivate(null);
                                                            break;
                                                        }
                                                    }

                                                }

                                            }

                                        }

                                        // On a Wily5 stage, Door1 is activated and a cutscene
                                        // object is created. If a count remains, the generic block
                                        // below activates the door again; with a count of 2, each
                                        // spends one.
                                        if (t.TargetName.Equals("Door1") && StageScreen.Instance.GetStageName().Contains("Wily5") && t.TimesTriggered > 0)
                                        {
                                            act.DoActivate(this);
                                            t.TimesTriggered--;
                                            new Wahwee5CutScene1();
                                        }
                                        else if (t.TargetName.Equals("CameraBossHallway") && !StageScreen.Instance.StageName().Contains("Splash") && !StageScreen.Instance.StageName().Contains("Snake") && !StageScreen.Instance.StageName().Contains("Time"))
                                        {
                                            // Hallway camera triggers clear the stage's enemies
                                            // except on stages whose names contain Splash, Snake
                                            // or Time, and they still activate the camera below.
                                            StageScreen.Instance.stage.RemoveEnemies();
                                        } else if (act is DynamicMeshObject && (act as DynamicMeshObject).Controller != null)
                                        {
                                            (act as DynamicMeshObject).Controller.Activate();
                                        }

                                        // Each activation spends one use, so once TimesTriggered
                                        // reaches 0 the target is left alone until Reset.
                                        if (t.TimesTriggered > 0 && act != null)
                                        {
                                            act.DoActivate(this);
                                            t.TimesTriggered--;
                                        }

                                    }
                                    else if (t.TimesTriggered>0)
                                    {
                                       
                                        act.DoDeactivate(this);
                                        t.TimesTriggered--;
        
                                    }
                                }
                        }

                    }
                }
            }
            
        }

        public void Destroy()
        {
            // The body is removed only if it is in the space, and then the component is
            // unregistered.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_body))
                MM25DGame.Instance.PhysicsSystem.Remove(_body);
            MM25DGame.Instance.Components.Remove(this);
        }
        /// <summary>
        /// Matches TargetName against each IActivatable component's UniqueName, ignoring case. The
        /// first match becomes Target; with no match Target stays unchanged.
        /// </summary>
        private void FindTarget(MM25DContentLibBase.Trigger t)
        {
            foreach (GameComponent c in MM25DGame.Instance.Components)
                if (c is IActivatable)
                {
                    IActivatable act = (IActivatable)c;
                    if (t.TargetName.ToLower() == act.UniqueName.ToLower())
                    {
                        t.Target = c;
                        break;
                    }
                }
        }
    }
}
