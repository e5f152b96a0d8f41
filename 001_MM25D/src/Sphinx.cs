/*
 * Runs a stationary boss made of one main physics box and two mouth boxes. The mouth is a separate
 * sprite that Update repositions every frame from the main body's position. After Init and
 * activation, Update steps a state machine: the boss rises to a fixed height, then alternates
 * between IDLE, where it fires aimed head shots on a timer, and SHOOT, where it opens its mouth
 * and releases a few homing SphinxProjectile missiles. Kill spawns explosions and fires the defeat
 * triggers. Remove clears every SphinxProjectile and the mouth boxes. SphinxProjectile steers
 * toward the closest player in small, clamped turns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25DContentLibBase;

namespace MM25D
{
    public class Sphinx : Robot
    {
        /// <summary>
        /// Exposes the main sprite; head and mouth shot offsets are added to Body.Body.Position.
        /// </summary>
        public SpriteObject Body
        {
            get
            {
                return _sprite;
            }
        }
        
        /// <summary>
        /// Upper bound on mouth missiles per SHOOT phase, counted in proj and reset when that phase
        /// ends.
        /// </summary>
        private int MAXPROJ = 3;
        
        /// <summary>
        /// Millisecond accumulators scaled by Globals.speedPlayer: _elapsed times the current
        /// state, _elapsedHead spaces head shots during IDLE, and _elapsedMouth spaces mouth
        /// missiles during SHOOT.
        /// </summary>
        private float _elapsed, _elapsedHead, _elapsedMouth;
        private int proj;
        
		/// <summary>
		/// Main 70x80x70 box that carries the sprite, takes the rise velocity and is locked against
		/// rotation.
		/// </summary>
		private BEPUphysics.Entities.Prefabs.Box _body;
		/// <summary>
		/// Thin 40x15x40 box kept in front of the mouth, in the NCEnemies group unlike the other
		/// two boxes.
		/// </summary>
		private BEPUphysics.Entities.Prefabs.Box _mouthInsidesB;
        /// <summary>
        /// Mouth-sized box in the InvincibleEnemies group, taken out of collision while the mouth
        /// is fully open.
        /// </summary>
        private BEPUphysics.Entities.Prefabs.Box _mouthB;
        
        /// <summary>
        /// Minimum milliseconds between two mouth missiles.
        /// </summary>
        private int MOUTHPROJ = 600;
        
		/// <summary>
		/// Unique names of components activated once the boss is defeated.
		/// </summary>
		List<string> _triggersOnDefeat = new List<string>();

        /// <summary>
        /// The boss rises at YSPEED units per second, before speed scaling, until it is YDISTANCE
        /// above its spawn height.
        /// </summary>
        private float YSPEED = 30, YDISTANCE = 110;
        
        /// <summary>
        /// Target height of the rise, fixed in Init from the spawn position before the body moves.
        /// </summary>
        private float startY;
	   
        /// <summary>
        /// Wait before the mouth opens; IDLE overwrites it with a random value on every frame.
        /// </summary>
        private float IDLETIMER = 3000;
        private float OPENMOUTHTIMER = 3000;
        private float TIMERSHOOTINGHEAD = 1000;
        
        private SpriteObject _mouth;
        
        /// <summary>
        /// Current phase; starts at RISE, then alternates between IDLE and SHOOT.
        /// </summary>
        private SphinxState state;
        
        public Sphinx()
        {
            _className = "Sphinx";
            _life = 17;
            damageID = damageID.SPHINX;
            damageVal = 8;
        }
        
        public override void Init(SpawnableParametersBase parameters)
        {
            // With both activation distances at float.MaxValue, no distance limit from these
            // fields restricts activation; Update also calls Activate itself.
            XdistanceActivate = float.MaxValue;
            YdistanceActivate = float.MaxValue;
            
            // Per-weapon damageChart values: the quick boomerang gets 2, while the laser trident
            // and tornado shot get 0.5.
            damageChart.Add(damageID.LASERTRIDENT, 0.5f);
            damageChart.Add(damageID.QUICKBOOMERANG, 2f);
            damageChart.Add(damageID.TORNADOSHOT, 0.5f);
            
            state = SphinxState.RISE;
            
        	_body = new BEPUphysics.Entities.Prefabs.Box(parameters.Position, 70, 80, 70);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            
            // Example: a spawn at Y = 40 gives startY = 150, the height where RISE stops.
            startY = parameters.Position.Y + YDISTANCE;
            
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            
            UniqueName = parameters.UniqueName;
            
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            // A zero inverse inertia tensor gives BEPU infinite rotational inertia, so contacts
            // can never spin the boss.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0,0,0,0,0,0,0,0,0);
            
            _sprite = new SpriteObject(_body);
            
            _sprite.CenterOffsetY = -50f;
            _sprite.TextureResizeFactor = 0.6F;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Sphinx", false, 0, 0f, -1, true);
            MM25DGame.Instance.Components.Add(this);
            
            
            // The mouth sprite sits on a zero-size box that is not added to the physics system
            // here; Update sets its position directly each frame.
            _mouth = new SpriteObject(new BEPUphysics.Entities.Prefabs.Box(Vector3.Zero, 0,0,0));
            _mouth.TextureResizeFactor = 0.6F;
            _mouth.AnimationSet = Globals.AnimationSets[_className];
            _mouth.setAnimationSequence("Sphinx_mouth_closed", false, 0, 0f, -1, true);
            
            // Only a starting point for building the two mouth boxes below; Update replaces it on
            // the first frame.
            if(parameters.XAxisBounded)
            _mouth.Body.Position = parameters.Position - new Vector3(0,0,-20);
            else
            _mouth.Body.Position = parameters.Position - new Vector3(-20,0,0);
            
            _mouth.CenterOffsetY = -20f;
            
            _mouthB = new BEPUphysics.Entities.Prefabs.Box(_mouth.Body.Position, 40, 80, 40);
            MM25DGame.Instance.PhysicsSystem.Add(_mouthB);
            _mouthB.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            // All three boxes share one tag, so hits on any of them resolve to this Sphinx.
            _mouthB.Tag = tag;
            
            _mouthInsidesB = new BEPUphysics.Entities.Prefabs.Box(_mouth.Body.Position, 40, 15, 40);
            MM25DGame.Instance.PhysicsSystem.Add(_mouthInsidesB);
            _mouthInsidesB.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _mouthInsidesB.Tag = tag;
          
            // Keeps the main body on the plane through its spawn point with a Z normal.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0,0,1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            
            if(parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
                _mouth.RotateZ = parameters.XAxisBounded;
            }
        
            // Mirroring is decided in three steps. Inverted movement gives false and anything else
            // gives true, single player forces false, and a stage whose ignored axis is not Z
            // flips the result. Example: single player with a non-Z ignored axis ends with true.
            setInvertMovement(parameters.inverted);
            if(InvertMovement())
                _sprite.MirrorHz = false;
            else
                _sprite.MirrorHz = true;
            
            if(MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
                _sprite.MirrorHz = false;
            
            if(!CurrentIgnoredAxisISZ())
                _sprite.MirrorHz = !_sprite.MirrorHz;
            
            Sprite.Size = 60F;
            
            // Copies the names so the list stays usable after Init.
            if(parameters.TriggersWhenKilled != null)
            {
                foreach(string s in parameters.TriggersWhenKilled)
                {
                    _triggersOnDefeat.Add(s);
                }
            }
            
            // The mouth must be flipped the same way as the body, so it copies the final value.
            _mouth.MirrorHz = _sprite.MirrorHz;
            // Registers the boss under its unique name so stage triggers can activate it.
            StageScreen.Instance.stage.SetActivatable(this, parameters.UniqueName);
        }
        
        /// <summary>
        /// Kills every Taketento and Battonton in the game without dropping power-ups, clearing
        /// regular enemies from the boss fight.
        /// </summary>
        public override void Activate(object sender)
        {
            _activated = true;
            
            // Matches are gathered first and killed after the loop, so Components is not being
            // enumerated while KillNoPowerUp runs.
            ArrayList removedComponents = new ArrayList();
            foreach (GameComponent g in MM25DGame.Instance.Components)
            {
                if (g is Taketento)
                    removedComponents.Add(g);
                if (g is Battonton)
                    removedComponents.Add(g);
            }
            
            while (removedComponents.Count > 0)
            {
                ((Robot)removedComponents[0]).KillNoPowerUp();
                removedComponents.RemoveAt(0);
            }
        }
        
        /// <summary>
        /// Each frame: place the mouth and its boxes, update mouth collision, advance timers, apply
        /// contact damage, then run the current state.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            
            // Mouth placement by axis, for a body at (0,100,0): a Z-ignored axis gives
            // (46.75,114,0), or (-46.75,114,0) when inverted; otherwise it gives (0,114,-46.75).
            if (!CurrentIgnoredAxisISZ())
            {
                _mouth.Body.Position = _body.Position - new Vector3(0, -14, 46.75F);
            }
            else if (InvertMovement())
            {
                _mouth.Body.Position = _body.Position - new Vector3(46.75F,-14f, 0);
            }
            else
            {
                _mouth.Body.Position = _body.Position + new Vector3(46.75F,14f, 0);
            }
            
            // The mouth box sits 13 units from the mouth toward the body along the active axis,
            // and the insides box sits 22 units from it.
            if(!CurrentIgnoredAxisISZ())
            _mouthB.Position = _mouth.Body.Position + new Vector3(0, -3,13);
            else
            _mouthB.Position = _mouth.Body.Position + new Vector3(InvertMovement() ? 13 : -13,-13, 0);
            
            if(!CurrentIgnoredAxisISZ())
            _mouthInsidesB.Position = _mouth.Body.Position + new Vector3(0,0, 22);
            else
            _mouthInsidesB.Position = _mouth.Body.Position + new Vector3(InvertMovement() ? 22 : -22,0, 0);
            
            // While the mouth is fully open, NoBroadPhase removes the mouth box from collision
            // detection so shots can reach the NCEnemies insides box. Defer hands the decision
            // back to the group rules, which keep the mouth box invincible.
            if (_mouth.GetAnimSequence().Equals("Sphinx_mouth_opened"))
            {
                _mouthB.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase;
            }
            else
            {
                _mouthB.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.Defer;
            }
            
            // Activate sets _activated, so this runs only on the first frame; the boss never waits
            // for a trigger.
            if (!_activated)
                    Activate(null);
            
            base.Update(gameTime);
            _mouth.CenterOffsetY = -20f;
            
            _elapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;

            // Kill is called on any frame where life is zero or less, and the rest of Update still
            // runs in that frame.
            if(_life <= 0)
                Kill();

            if (!_activated)
                return;
            // Applies contact damage before the state logic.
            MakeDamage();
            
            switch (state)
            {
                // RISE pushes the body up each frame; once it passes startY it is snapped back to
                // exactly startY, so overshoot from one large frame is discarded.
                case SphinxState.RISE:
                
                _sprite.setAnimationSequence("Sphinx", false, 0, 0f, -1, true);
                
                _body.LinearVelocity = new Vector3(0,YSPEED,0) * Globals.speedPlayer;
                
                if (_body.Position.Y > startY)
                {
                    _body.Position = new Vector3(_body.Position.X, startY, _body.Position.Z);
                    state = SphinxState.IDLE;
                    // Clearing _elapsed makes the first idle wait start from the moment the rise
                    // ends.
                    _elapsed = 0;
                }
                
                break;
                
                case SphinxState.IDLE:
                
                _sprite.setAnimationSequence("Sphinx", false, 0, 0f, -1, true);
                
                // Stops the rise velocity so the boss hovers in place.
                _body.LinearVelocity = new Vector3(0,0,0);
                
                // A fresh wait is drawn on every IDLE frame and compared with the _elapsed value
                // accumulated so far.
                switch (Globals.Random.Next(1,4))
                {
                case 1:
                    IDLETIMER = 2000;
                    break;
                case 2:
                    IDLETIMER = 3000;
                    break;
                case 3:
                    IDLETIMER = 4000;
                    break;
                case 4:
                    IDLETIMER = 5000;
                    break;
                }
                
                // Starts the open animation, which chains into Sphinx_mouth_opened. Mouth missiles
                // and the collision change only begin once that chained sequence is reached.
                if(_elapsed >= IDLETIMER)
                {           
                    state = SphinxState.SHOOT;
                    _mouth.setAnimationSequence("Sphinx_mouth_open", false, 0, 0, -1, true);
                    _mouth.setNextAnimationSequence("Sphinx_mouth_opened");
                    
                    _elapsedHead = 0;
                    _elapsed = 0;
                }
                
                // _elapsedHead counts only during IDLE, so head shots stop while the mouth is
                // open.
                _elapsedHead += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                
                // Fires one aimed shot every TIMERSHOOTINGHEAD milliseconds. The offset moves the
                // muzzle 51 units up and 37 units sideways toward the facing side, e.g. (37,51,0)
                // for a mirrored sprite on a Z-ignored axis.
                if (_elapsedHead >= TIMERSHOOTINGHEAD)
                {
                    _elapsedHead = 0;
                    
                    Vector3 offset2 = new Vector3(0, 4.5F, 0);
					
					if(CurrentIgnoredAxisISZ())
					{
						if(_sprite.MirrorHz)
							offset2 = new Vector3(37f,51f,0);
						else
							offset2 = new Vector3(-37f,51f,0);
					}
					else if(_sprite.MirrorHz)
						offset2 = new Vector3(0,51f,-37);
					else
						offset2 = new Vector3(0,51f,37f);
					
					// The shot is aimed at the current position of the closest player's sprite
					// body.
					PetitSnakeyProjectile p = new PetitSnakeyProjectile(Body.Body.Position + offset2, 0, !CurrentIgnoredAxisISZ(), (Robot)this, 200f);
					AudioPlayer.PlaySfx("sniperarmor_shoot");
					p.Shoot(Body.Body.Position+offset2, ClosestPlayer().Robot.Sprite.Body.Position);
                    
                }
                
                
                break;
                
                case SphinxState.SHOOT:
                
                // Mouth muzzle offset: 15 units up and 34 units toward the facing side, chosen the
                // same way as the head offset.
                Vector3 offset = new Vector3(0, 15F, 0);
					
					if(CurrentIgnoredAxisISZ())
					{
						if(_sprite.MirrorHz)
							offset = new Vector3(34f,15f,0);
						else
							offset = new Vector3(-34f,15f,0);
					}
					else if(_sprite.MirrorHz)
						offset = new Vector3(0,15f,-34);
					else
						offset = new Vector3(0,15f,34f);
                
                _elapsedMouth += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                
                // A missile needs the fully open animation, more than MOUTHPROJ ms since the last
                // one, and fewer than MAXPROJ this phase. _elapsedMouth starts at 0 when the phase
                // begins, so the first missile comes at least 600 ms in. Within the 3000 ms phase,
                // at most three are fired.
                if (_mouth.GetAnimSequence().Equals("Sphinx_mouth_opened") && _elapsedMouth > MOUTHPROJ && proj < MAXPROJ)
                {
                    proj++;
                    _elapsedMouth = 0;
                    new SphinxProjectile(Body.Body.Position + offset, 0, !CurrentIgnoredAxisISZ(), (Robot)this);
                }
                
                // Ends the phase by resetting all three counters, so the next SHOOT phase can fire
                // its full set again, and chains the close animation into the closed pose.
                if (_elapsed >= OPENMOUTHTIMER)
                {
                    proj = 0;
                    _elapsedMouth = 0;
                    _elapsed = 0;
                    state = SphinxState.IDLE;
                    _mouth.setAnimationSequence("Sphinx_mouth_close", false, 0, 0, -1, true);
                    _mouth.setNextAnimationSequence("Sphinx_mouth_closed");
                }
                
                break;
            }

        }
        
        /// <summary>
        /// Spawns nine explosions: one at the center, then eight at fixed offsets in the Y-Z plane
        /// for DEPTH orientation or in the X-Y plane otherwise, including a second one at the
        /// center.
        /// </summary>
        public override void Kill()
        {
            AudioPlayer.PlaySfx("explosion_e");
            
            new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);
            
            if(GetOrientation() == Orientation.DEPTH){
                new ExplosionEffect(_sprite.Body.Position + new Vector3(0,0,0), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);
                new ExplosionEffect(_sprite.Body.Position + new Vector3(0,0,35), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);
                
                new ExplosionEffect(_sprite.Body.Position + new Vector3(0,25,25), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);
                new ExplosionEffect(_sprite.Body.Position + new Vector3(0,0,25), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);
                
                new ExplosionEffect(_sprite.Body.Position + new Vector3(0,25,-25), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);
                new ExplosionEffect(_sprite.Body.Position + new Vector3(0,0,-35), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);
                
                new ExplosionEffect(_sprite.Body.Position + new Vector3(0,-25,-25), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);
                new ExplosionEffect(_sprite.Body.Position + new Vector3(0,-25,0), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);
                
            }else{
            new ExplosionEffect(_sprite.Body.Position + new Vector3(0,0,0), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);
            new ExplosionEffect(_sprite.Body.Position + new Vector3(0,35,0), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);

            new ExplosionEffect(_sprite.Body.Position + new Vector3(25,25,0), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);
            new ExplosionEffect(_sprite.Body.Position + new Vector3(0,25,0), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);

            new ExplosionEffect(_sprite.Body.Position + new Vector3(25,-25,0), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);
            new ExplosionEffect(_sprite.Body.Position + new Vector3(0,-35, 0), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);

            new ExplosionEffect(_sprite.Body.Position + new Vector3(-25,-25, 0), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);
            new ExplosionEffect(_sprite.Body.Position + new Vector3(-25,0, 0), ExplosionEffect.ExplosionType.ExplosionA, GetOrientation(), 0);
            }
            base.Kill();    
            
            // Triggers fire only when life is actually used up, not on other calls to Kill.
            if (Life <= 0)
			{
                // For each trigger name, the first IActivatable component whose UniqueName
                // matches, ignoring case, is activated. The break stops the search at that first
                // match, so each name activates one component.
                foreach (string uname in _triggersOnDefeat)
				{
					foreach (GameComponent component in MM25DGame.Instance.Components)
					{
						if (component is IActivatable)
						{
							IActivatable a = (IActivatable)component;
							if (a.UniqueName.ToLower() == uname.ToLower())
							{
								a.DoActivate(this);
								break;
							}
						}
					}
				}
			}
        }
        
        /// <summary>
        /// Removes every SphinxProjectile in the game, whichever Sphinx fired it, before taking
        /// down the sprites and mouth boxes.
        /// </summary>
        public override void Remove()
        {
            DestroyProjectiles();
            _sprite.Remove();
            _mouth.Remove();
            // The Contains checks keep a box from being removed from the physics system twice.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_mouthInsidesB))
                MM25DGame.Instance.PhysicsSystem.Remove(_mouthInsidesB);
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_mouthB))
                MM25DGame.Instance.PhysicsSystem.Remove(_mouthB);
            base.Remove();

        }
        
        /// <summary>
        /// Flags the mouth sprite only when the base result is not -1 and the damage is positive;
        /// the base result is returned unchanged.
        /// </summary>
        public override float TakeDamage(damageID did, float damage)
        {
            float t = base.TakeDamage(did, damage);

            if (t != -1 && damage > 0)
            {
                _mouth.dissapearOneFrame = true;
            }

            return t;
        }
        
        private void DestroyProjectiles()
        {
            // Same two-pass pattern as Activate: collect first, then remove, so Components is not
            // enumerated while Remove runs.
            ArrayList removedComponents = new ArrayList();
            foreach (GameComponent g in MM25DGame.Instance.Components)
            {
                if (g is SphinxProjectile)
                    removedComponents.Add(g);
            }
            
            while (removedComponents.Count > 0)
            {
                ((SphinxProjectile)removedComponents[0]).Remove();
                removedComponents.RemoveAt(0);
            }
        }
    }
    
    /// <summary>
    /// Homing missile from the Sphinx mouth. It re-aims at the closest player on a fixed period and
    /// moves along its current heading with speed capped at CHASINGSPEED.
    /// </summary>
    public class SphinxProjectile : Projectile
    {
        public float SPEED = 130F;

        private Vector3 startpos, endpos = Vector3.Zero;
        
        float _elapsedTime;
        /// <summary>
        /// Starts at 500 while UPDATETIMER is 50, so the missile steers on every frame until this
        /// surplus is drained, then about once every 50 ms.
        /// </summary>
        float _elapsedTimer = 500;
        
        private float ACCELERATIONTIME;
        private float currentAngle;
        private float UPDATETIMER = 50;
        
        /// <summary>
        /// Largest turn in radians allowed per steering step after the first.
        /// </summary>
        private float ROTATESPEED = 0.15f;
        private float CHASINGSPEED = 40;
        
        private Vector3 forward = Vector3.Zero;
        
        /// <summary>
        /// The first steering step is not clamped, so the missile points straight at its target at
        /// launch.
        /// </summary>
        bool freeRot = true;

        /// <summary>
        /// A radius-4 sphere in the EDWeapons group, tagged as a weapon projectile, dealing 2
        /// damage.
        /// </summary>
        public SphinxProjectile(Vector3 position, float init, bool ZAxis, Robot owner)
            : base(new BEPUphysics.Entities.Prefabs.Sphere(position, 4), damageID.PETITSNAKEY, ZAxis, owner)
        {
            Damage = 2;
            // In seconds, compared with _lifeTime, which accumulates TotalSeconds.
            _maxLifeTime = 10.5f;
            startpos = position;
            TextureResizeFactor = 0.3F;
			AnimationSet = Globals.AnimationSets["Sphinx"];
			setAnimationSequence("Sphinx_homing_missile",false,0,0f,-1,true);
			
			Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EDWeapons;
			EntityTag tag = new EntityTag();
			tag.Owner = this;
			tag.Type = EntityTag.EntityType.WeaponProjectile;
			Body.Tag = tag;
        }
        
        /// <summary>
        /// Empty override: the heading comes only from the steering in Update.
        /// </summary>
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
        }

        public override void Update(GameTime gameTime)
        {
        	// The default Matrix3X3 is all zeros, which locks the sphere's rotation.
        	_body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();
            // The `as` cast yields null when the closest player is not a ProtoMan, and the sprite
            // body position is used as the target in that case.
            ProtoMan protoman = owner.ClosestPlayer().Robot as ProtoMan;
            // For a ProtoMan the target is NewBody; for other robots it is the sprite body.
            Vector3 targetPos = protoman != null ? protoman.NewBody.Position : owner.ClosestPlayer().Robot.Sprite.Body.Position;
            
            _elapsedTimer += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            
            if (_elapsedTimer >= UPDATETIMER)
            {
                // Subtracting rather than resetting carries leftover time into the next period.
                _elapsedTimer -= UPDATETIMER;
                // The owner's axis picks the steering plane: X-Y when the ignored axis is Z,
                // otherwise Z-Y.
                if (owner.CurrentIgnoredAxisISZ())
				{
					float x = targetPos.X - _body.Position.X;
					// Turn needed = angle to target minus current heading, wrapped into [-π, π] so
					// the missile turns the short way. Example: heading 170°, target at -170°
					// gives -340°, wrapped to +20°.
					float rotationTowardsPlayer = WrapAngle((float)Math.Atan2(targetPos.Y - _body.Position.Y, x) - currentAngle);
			  
					if (freeRot)
					{
					  freeRot = false;
					}
					else
					{
					  rotationTowardsPlayer = MathHelper.Clamp(rotationTowardsPlayer, -ROTATESPEED, ROTATESPEED);
					}
			  
					currentAngle = WrapAngle(currentAngle + rotationTowardsPlayer);
				    // The heading becomes a unit vector in the X-Y plane; forward.Z keeps its
				    // previous value, which is zero unless set elsewhere.
				    forward = new Vector3((float)Math.Cos(currentAngle), (float)Math.Sin(currentAngle), forward.Z);
				    forward.Normalize();
					Rotations = (new Vector3(0, 0, currentAngle));
				}
				else
				{
					float z = targetPos.Z - _body.Position.Z;
					float rotationTowardsPlayer = WrapAngle((float)Math.Atan2(targetPos.Y - _body.Position.Y, z) - currentAngle);
			  
					if (freeRot)
					{
					  freeRot = false;
					}
					else
					{
					  rotationTowardsPlayer = MathHelper.Clamp(rotationTowardsPlayer, -ROTATESPEED, ROTATESPEED);
					}
			  
					currentAngle = WrapAngle(currentAngle + rotationTowardsPlayer);
				    // Same steering in the Z-Y plane, with the sprite rotated about X by π minus
				    // the heading.
				    forward = new Vector3(forward.X, (float)Math.Sin(currentAngle), (float)Math.Cos(currentAngle));
				    forward.Normalize();
					Rotations = (new Vector3(-currentAngle+MathHelper.Pi, 0, 0));
				}
            }
            
            
            
            float speed = MathHelper.Lerp(0, CHASINGSPEED, _elapsedTime / ACCELERATIONTIME);

            // Speed is capped at CHASINGSPEED, whatever the interpolation returns.
            if (speed > CHASINGSPEED)
            {
                speed = CHASINGSPEED;
            }

            
            _body.LinearVelocity = forward * speed * Globals.speedPlayer;

            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;

            // Expires after _maxLifeTime seconds or when _terminate is set, playing a sound first.
            if (_lifeTime >= _maxLifeTime || _terminate)
            {
                AudioPlayer.PlaySfx("damage_enemy");
                Remove();
            }
            base.Update(gameTime);
        }
        
        public override void Remove()
        {
            // The bool RotateZ is cast to Orientation: true gives 1, false gives 0.
            new ExplosionEffect(Body.Position, ExplosionEffect.ExplosionType.ExplosionRobot,(Orientation)(RotateZ?1:0), 0);
            base.Remove();
        }

        /// <summary>
        /// Adds or subtracts 2π until the angle lies in [-π, π]. Example: 3π/2 becomes -π/2.
        /// </summary>
        private static float WrapAngle(float radians)
        {
            while (radians < -MathHelper.Pi)
            {
                radians += MathHelper.TwoPi;
            }
            while (radians > MathHelper.Pi)
            {
                radians -= MathHelper.TwoPi;
            }
            return radians;
        }
    }
}
