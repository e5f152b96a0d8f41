/*
 * Spawns bubble platforms on a repeating timeline and defines the two bubble kinds. BubbleGroup
 * walks a looping schedule taken from its parameters, creates a big or small bubble at each
 * entry's position once per cycle, and keeps the created sprites so that Remove can tear them
 * down. BigBubble rises steadily, joins physics only once its appear animation has given way to
 * floating, and shows a standing animation while a player rests on it. SmallBubble joins physics
 * at once and plays its burst animation two seconds after a player stands on it or it touches
 * water or spikes. Both kinds remove themselves once their sprite reports an empty animation
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.CollisionTests;
using Microsoft.Xna.Framework.Graphics;
using MM25D.StageObjects;

namespace MM25D.StageObjects
{
    public class BubbleGroup : GameComponent
    {
        public BubblesParameters Parameters;
        public string UniqueName
        {
            get
            {
                return Parameters.Name;
            }
        }

        Stage _s;        

        float _totalElapsed = 0;
        List<SpriteObject> _bubbles = new List<SpriteObject>();
        public List<SpriteObject> Bubbles
        {
            get { return _bubbles; }
            set { _bubbles = value; }
        }
        /// <summary>
        /// Start time of each entry in seconds from the beginning of each timeline cycle, copied
        /// from Parameters.BubbleAppear by Init.
        /// </summary>
        private List<float> _bubbleStart = new List<float>();
        /// <summary>
        /// One flag per schedule entry, set when that entry has spawned in the current cycle and
        /// cleared when the cycle wraps.
        /// </summary>
        private List<bool> _bubbleAppeared = new List<bool>();

        public BubbleGroup(Stage s)
            : base(MM25DGame.Instance)
        {
            _s = s;
            


        }
        public void Init()
        {
            // Init must run after Parameters is set and before Update, because Update indexes
            // these lists over BubbleAppear.Count. Calling it twice appends a second copy of the
            // schedule.
            for (int i = 0; i < Parameters.BubbleAppear.Count; i++)
            {
                _bubbleStart.Add(Parameters.BubbleAppear[i]);
                _bubbleAppeared.Add(false);
            }
        }
        public void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
            foreach (SpriteObject bu in _bubbles)
            {                
                bu.Remove();
            }
            _bubbles.Clear();
        }

        public override void Update(GameTime gameTime)
        {
            if (MM25DGame.Instance.UpdatePhysics == false) return;

            // Uses unscaled seconds, so Globals.speedPlayer does not stretch this schedule the way
            // it stretches the asteroid spawner's.
            float elapsedGameTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            _totalElapsed += elapsedGameTime;

            // Wrapping subtracts the cycle length and clears all flags, so each entry fires once
            // per cycle. TimeLine 4 with BubbleAppear [1, 2.5] spawns at 1 and 2.5 s, then again
            // at 5 and 6.5 s.
            if (_totalElapsed >= Parameters.TimeLine)
            {
                _totalElapsed -= Parameters.TimeLine;
                for (int i = 0; i < _bubbleAppeared.Count; i++)
                {
                    _bubbleAppeared[i] = false;
                }
            }
            // Parameters.BigBubble and Parameters.Positions are read at the same index, so each
            // must be at least as long as BubbleAppear. An entry at time 0 fires on the first
            // frame of each cycle.
            for (int i = 0; i < Parameters.BubbleAppear.Count; i++)
            {
                if (_totalElapsed >= _bubbleStart[i] && !_bubbleAppeared[i])
                {
                    if (Parameters.BigBubble[i])
                    {
                        BigBubble bu = new BigBubble(Parameters.Positions[i]);
                        _bubbleAppeared[i] = true;
                        _bubbles.Add(bu);
                        if (Parameters.XAxisAligned)
                            bu.RotateZ = true;
                    }
                    else
                    {
                        SmallBubble sb = new SmallBubble(Parameters.Positions[i]);
                        _bubbles.Add(sb);
                        _bubbleAppeared[i] = true;
                        if(Parameters.XAxisAligned)
                            sb.RotateZ = true; 
                    }
                }
            }
        }
    }
    public class BigBubble : SpriteObject
    {
        const float Lifetime = 500f;
        /// <summary>
        /// Creates a flat 10x2x10 box but leaves it out of the physics space; Update adds it once
        /// Float has followed Appear.
        /// </summary>
        public BigBubble(Vector3 position)
            : base(new Box(position, 10, 2, 10))
        {
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Bubble;


            CenterOffsetY = 14;
            this.TextureResizeFactor = 0.3f;
            this.AnimationSet = Globals.AnimationSets["BigBubble"];
            setAnimationSequence("Appear", false, 0,0,-1,true);
            // Queues Float to follow Appear; Update watches for Float to decide when the body
            // enters physics.
            setNextAnimationSequence("Float");
            EntityTag ut = new EntityTag();
            ut.Owner = this;
            ut.Type = EntityTag.EntityType.BigBubble;
            this.Body.Tag = ut;
            Body.CollisionInformation.Events.CreatingPair += new CreatingPairEventHandler<EntityCollidable>(Events_CreatingPair);
            
                
        }
        bool burst = false;
        /// <summary>
        /// Runs while a collision pair is being created, so overlap with an entity tagged as a
        /// water surface or spike is enough to mark the bubble for bursting.
        /// </summary>
        void Events_CreatingPair(EntityCollidable sender, BroadPhaseEntry other, NarrowPhasePair pair)
        {
            EntityCollidable e = other as EntityCollidable;
            if (e.Entity != null && e.Entity.Tag != null && e.Entity.Tag is EntityTag)
            {
                if ((e.Entity.Tag as EntityTag).Type.Equals(EntityTag.EntityType.WaterSurface) ||
                    (e.Entity.Tag as EntityTag).Type.Equals(EntityTag.EntityType.Spike))
                {
                    burst = true;
                }
            }
        }

        public override void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
            base.Remove();
        }
        public override void Update(GameTime gameTime)
        {
            
            base.Update(gameTime);
            // An empty sequence name ends the bubble's life, which is why this check comes
            // straight after the base update.
            if(GetAnimSequence().Equals(""))
            {
                Remove();
                return;
            }
            // Upward speed is reset every frame to 20 units times the speed factor, so the bubble
            // rises steadily whatever it hits.
            Body.LinearVelocity = new Vector3(0, 20, 0) * Globals.speedPlayer;
            
            // Once burst is set, Burst is requested every frame and the rest of Update is skipped,
            // so the bubble stops reacting to players.
            if (burst)
            {
                setAnimationSequence("Burst", false, 0, 0, -1, false);
                
            }
            if (burst)
                return;
            // The body enters physics only after Appear hands over to Float, so nothing can
            // collide with or stand on the bubble during its appear animation.
            if (GetAnimSequence().Equals("Float"))
            {
                if (!MM25DGame.Instance.PhysicsSystem.Entities.Contains(Body))
                {
                    MM25DGame.Instance.PhysicsSystem.Add(Body);
                    Body.CollisionInformation.Events.CreatingPair += new CreatingPairEventHandler<EntityCollidable>(Events_CreatingPair);
                }
            }
            // Resetting to Float each frame undoes the previous frame's StandOn, so StandOn shows
            // only while a player's support entity is this body.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(Body))
            {
                setAnimationSequence("Float", false, 0, 0, -1, true);
            }
            // Single player checks player 0 only, and multiplayer checks players 0 and 1. Each
            // robot is cast to ProtoMan to read its support finder.
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                if ((MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.SupportFinder.SupportData != null)
                    if ((MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.SupportFinder.SupportData.Value.Entity == Body)
                    {
                        setAnimationSequence("StandOn", false, 0, 0, -1, true);
                    }
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
            {
                if ((MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.SupportFinder.SupportData != null)
                    if ((MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.SupportFinder.SupportData.Value.Entity == Body)
                    {
                        setAnimationSequence("StandOn", false, 0, 0, -1, true);
                    }
                if ((MM25DGame.Instance.Players[1].Robot as ProtoMan).NewBody.SupportFinder.SupportData != null)
                    if ((MM25DGame.Instance.Players[1].Robot as ProtoMan).NewBody.SupportFinder.SupportData.Value.Entity == Body)
                    {
                        setAnimationSequence("StandOn", false, 0, 0, -1, true);
                    }
            }
        }
    }
    public class SmallBubble : SpriteObject
    {
        const float Lifetime = 2000;
        float _elapsedTime = 0;
        bool burst = false;
        /// <summary>
        /// Unlike BigBubble, this box joins physics at once in the StageBlock group and gets a
        /// single upward push of 10 that is never reapplied.
        /// </summary>
        public SmallBubble(Vector3 position)
            : base(new Box(position, 5, 5, 5))
        {            
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlock;
            MM25DGame.Instance.PhysicsSystem.Add(Body);
            Body.CollisionInformation.Events.CreatingContact += new CreatingContactEventHandler<EntityCollidable>(Events_CreatingContact);
            this.TextureResizeFactor = 0.3f;
            this.AnimationSet = Globals.AnimationSets["SmallBubble"];
            setAnimationSequence("Float", false, 0,0,-1,true);
            Body.LinearVelocity += new Vector3(0, 10, 0);
            EntityTag ut = new EntityTag();
            ut.Owner = this;
            ut.Type = EntityTag.EntityType.SmallBubble;
            this.Body.Tag = ut;
        }
        /// <summary>
        /// Reacts only when a contact is created, so the bubble must actually touch water or a
        /// spike to start its burst timer.
        /// </summary>
        void Events_CreatingContact(EntityCollidable sender, Collidable other, CollidablePairHandler pair, Contact contact)
        {
            EntityCollidable e = other as EntityCollidable;
            if (e.Entity.Tag != null && e.Entity.Tag is EntityTag)
            {
                if ((e.Entity.Tag as EntityTag).Type.Equals(EntityTag.EntityType.WaterSurface) ||
                    (e.Entity.Tag as EntityTag).Type.Equals(EntityTag.EntityType.Spike))
                {
                    burst = true;
                }
                
            }
        }
        public override void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
            base.Remove();
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (GetAnimSequence().Equals(""))
            {
                Remove();
                return;
            }
            if (burst)
            {
                // The burst timer counts unscaled milliseconds, and only once burst is set. At 16
                // ms frames the 2000 ms Lifetime is reached after 125 frames.
                _elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
            }
            if (_elapsedTime >= Lifetime)
            {
                if (GetAnimSequence().Equals(""))
                    Remove();
                // After the delay, Burst starts without looping, and the early return below stops
                // Float from overriding it.
                setAnimationSequence("Burst", false, 0, 0, -1, false);
            }
            if (GetAnimSequence().Equals("Burst"))
            {
                
                return;   
            }


            // Float is requested every frame until the bubble bursts. A standing player only sets
            // burst, so the bubble still floats for two more seconds.
            setAnimationSequence("Float", false, 0, 0, -1, true);
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                if ((MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.SupportFinder.SupportData != null)
                    if ((MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.SupportFinder.SupportData.Value.Entity == Body)
                    {
                        burst = true;
                    }
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
            {
                if ((MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.SupportFinder.SupportData != null)
                    if ((MM25DGame.Instance.Players[0].Robot as ProtoMan).NewBody.SupportFinder.SupportData.Value.Entity == Body)
                    {
                        burst = true;
                    }
                if ((MM25DGame.Instance.Players[1].Robot as ProtoMan).NewBody.SupportFinder.SupportData != null)
                    if ((MM25DGame.Instance.Players[1].Robot as ProtoMan).NewBody.SupportFinder.SupportData.Value.Entity == Body)
                    {
                        burst = true;
                    }
            }


        }
    }
}
