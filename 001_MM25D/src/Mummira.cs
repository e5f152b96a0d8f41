/*
 * Drives a pop-up enemy that takes no part in collisions until a player comes within 70 units. It
 * then appears, fires one projectile toward the nearest of seven fixed launch angles, and vanishes
 * again. Update advances the MummiraState machine each frame, and the State setter starts each
 * state's animation and switches the body's collision rule. Shoot reads targetpos, which Update
 * refreshes with the closest player's position, and launches a MummiraProjectile whose velocity
 * comes only from a direction vector.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionTests;
using BEPUphysics.CollisionRuleManagement;
using System.Xml.Serialization;
using MM25DContentLibBase;

namespace MM25D
{
  public class Mummira: Robot
    {
        private Box _body;
    /// <summary>
    /// Apart from the reset in Init, change it through State so the matching animation and
    /// collision rule are applied.
    /// </summary>
    private MummiraState _state;
	public MummiraState State
	{
	    get { return _state; }
	    set 
	    {
	    // Returning on an unchanged value keeps a repeated assignment from restarting the current
	    // animation.
	    if (_state == value) return;
	    _state = value;
	    switch(_state)
		{
		case MummiraState.APPEARING:
		{
		// Defer puts the body back into collisions after NoBroadPhase hid it. Idle_head is queued
		// so Update can spot the end of Appear when the current sequence name becomes Idle_head.
		_sprite.setAnimationSequence("Appear",false, 0, 0.0f, -1,false);
		_body.CollisionInformation.CollisionRules.Personal = CollisionRule.Defer;
        _sprite.setNextAnimationSequence("Idle_head");
		}
		break;
		case MummiraState.IDLE:	
		{
		_sprite.setAnimationSequence("Idle_head", false, 0, 0.0f, -1,true);
		}
		break;
		case MummiraState.SHOOTING:
		{
		_sprite.setAnimationSequence("Launch_head", false, 0, 0.0f, -1, false);
		}
		break;
		case MummiraState.IDLEPOSTSHOOTING:
		{
		_sprite.setAnimationSequence("Launched_head",false,0,0.0f,-1,true);
		_sprite.setNextAnimationSequence ("Idle_headless");
		}
		break;
		case MummiraState.DISAPPEARING:
		{
		// Dropping the queued sequence stops a leftover Idle_headless from replacing Disappear.
		// NoBroadPhase then takes the body out of collision detection while it is gone.
		_sprite.cancelNextAnimationSequence ();
		_sprite.setAnimationSequence("Disappear",false, 0, 0.0f, -1,false);
		_body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
		}
		break;
		}
	   }
    }
        /// <summary>
        /// Milliseconds of scaled game time shared by IDLE, IDLEPOSTSHOOTING and DISAPPEARING.
        /// Starting at 100 means the first IDLE reaches IDLETIMER (400) after 300 ms. It is not
        /// reset on entering NONE, so a later cycle enters IDLE with at least 1000 and shoots on
        /// its first IDLE update.
        /// </summary>
        private float _elapsedIdle = 100.0f;
        private float POSTSHOOTINGIDLETIMER = 1200;
        private float IDLETIMER = 400;
        private float DISSAPEAREDTIMER = 1000;
        Vector3 _size = new Vector3(0.8f, 0.8f, 1);
        /// <summary>
        /// Holds the closest player's position between updates, and Shoot then overwrites it with a
        /// launch direction.
        /// </summary>
        Vector3 targetpos = Vector3.Zero;

    public Mummira () : base()
    {
	_className = "Mummira";
    }

    public override void Init(SpawnableParametersBase parameters)
    {
	_life = 6;
	this.damageID = MM25D.damageID.MUMMIRA;
	damageVal = 6.0f;
	UniqueName = parameters.UniqueName;
	damageChart.Add (damageID.PHARAOHSHOTS, 2);
	damageChart.Add (damageID.PHARAOHSHOTM, 2);
	damageChart.Add (damageID.PHARAOHSHOTL, 2.5f);
        damageChart.Add (damageID.SEARCHSNAKE, 2);
        damageChart.Add (damageID.SHADOWBLADE, 1.5f);
	
	_body = new Box (parameters.Position, 18, 18, 18);
        
	_state = MummiraState.NONE;
	    
	MM25DGame.Instance.PhysicsSystem.Add(_body);
	_body.CollisionInformation.CollisionRules.Group =  CollisionDefinitions.CollisionGroups.NCEnemies;
	// Starts hidden from collision detection until the APPEARING transition switches the rule to
	// Defer.
	_body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;  
	    
	_sprite = new SpriteObject(_body);
	_sprite.CenterOffsetY = -32f;
	_sprite.TextureResizeFactor = 0.3f;
	    
	distanceActivate = 100.0f;
		
	// A point-on-plane joint with a +Z normal through the spawn position keeps the body on that
	// plane.
	popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0,0,1), _body.Position);
            
	MM25DGame.Instance.PhysicsSystem.Add(popjZ);
	    
	_sprite.AnimationSet = Globals.AnimationSets[_className];
		
	MM25DGame.Instance.Components.Add(this);
	_body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies; 
	EntityTag et = new EntityTag();
	et.Owner = this;
	_body.Tag = et;
	    	
	if( parameters.XAxisBounded )
	    SetAxis(Orientation.DEPTH);
	     
	Sprite.MirrorHz = parameters.mirrored;
		
	if( parameters.inverted )
	    setInvertMovement(true);
		
	// A zero inverse inertia tensor stops the body from rotating under collisions.
	_body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0,0,0,0,0,0,0,0,0);
		
    }

    public override void Deactivate (object sender)
    {
      
      if (DistanceToClosestPlayer () > distanceDeActivate) {
	    Remove();
    }
    }
	    
    public override void Update (GameTime gameTime)
    {
      // Death is handled first and returns, so a killed enemy does nothing else that frame.
      if (_life <= 0)
      {
	Kill ();
	return;
      }
	    
	// Deactivate removes the enemy once the closest player is farther than distanceDeActivate.
	if(!_activated) Activate(null);
	if(_activated) Deactivate(null);
	    
	base.Update(gameTime);
	    
	if (!_activated)
	    return;
	    
	// While Z is the ignored axis, facing compares X, otherwise Z. Example: body X 10 and player X
	// 20 gives -10, so MirrorHz becomes true. targetpos is left as it was during APPEARING and
	// DISAPPEARING.
	if(CurrentIgnoredAxisISZ() && this.State != MummiraState.APPEARING && this.State !=MummiraState.DISAPPEARING)
	{
	targetpos = ClosestPlayer().Robot.Sprite.Body.Position;
	_sprite.MirrorHz = _sprite.Body.Position.X - targetpos.X > 0 ? false : true;
	}
	else
	if ( this.State != MummiraState.APPEARING && this.State !=MummiraState.DISAPPEARING)
	{
	targetpos = ClosestPlayer().Robot.Sprite.Body.Position;
	_sprite.MirrorHz = _sprite.Body.Position.Z - targetpos.Z > 0 ? true : false;
	}
	
	if (DistanceToClosestPlayer() < 70 && _state == MummiraState.IDLEPOSTSHOOTING && _elapsedIdle>=POSTSHOOTINGIDLETIMER)
	   State = MummiraState.APPEARING;
	
	// A hidden enemy leaves NONE only here, when the closest player is under 70 units away.
	if (DistanceToClosestPlayer() < 70 && _state == MummiraState.NONE)
	   State = MummiraState.APPEARING;
   // MakeDamage runs on every active frame, whatever the state.
   MakeDamage();
	
	switch(_state)
	{
	default:
	break;
	
	case MummiraState.APPEARING:
	{
	 // Appear has finished once the queued Idle_head has become the current sequence.
	 if(_sprite.GetAnimSequence ().Equals("Idle_head"))
	 State = MummiraState.IDLE;
	}
	break;
	
	case MummiraState.IDLE:
	{
	// Scaled by Globals.speedPlayer, so a factor below 1 lengthens every timer in this machine.
	_elapsedIdle += gameTime.ElapsedGameTime.Milliseconds*Globals.speedPlayer;
	 if (_elapsedIdle >= IDLETIMER)
	  State = MummiraState.SHOOTING;
	}
	break;
	
	case MummiraState.SHOOTING:
	{
	// The timer is held at 0 while Launch_head plays. Shoot fires once GetAnimSequence returns an
	// empty name, and the state moves on at once, so each cycle fires a single shot.
	_elapsedIdle = 0;
	if(_sprite.GetAnimSequence().Equals(""))
	{
	 Shoot ();
	 State = MummiraState.IDLEPOSTSHOOTING;
	}
	}
	break;
	
	case MummiraState.IDLEPOSTSHOOTING:
	{
	 _elapsedIdle += gameTime.ElapsedGameTime.Milliseconds*Globals.speedPlayer;
	 // After 1200 ms the timer restarts from 0 for the DISAPPEARING wait.
	 if(_elapsedIdle >= POSTSHOOTINGIDLETIMER)
	 {
	  _elapsedIdle = 0;
	  State = MummiraState.DISAPPEARING;
	 }
	}
	break;
	
	case MummiraState.DISAPPEARING:
	{
	_elapsedIdle += gameTime.ElapsedGameTime.Milliseconds*Globals.speedPlayer;
	// Both conditions must hold: at least 1000 ms elapsed and an empty animation name.
	if(_elapsedIdle >= DISSAPEAREDTIMER && _sprite.GetAnimSequence().Equals(""))
	 State = MummiraState.NONE;
	}
	break;
	}
	    
    }
	
   public void Shoot()
   {
       	// The angle is measured in the active vertical plane (X–Y when Z is ignored, otherwise
       	// Z–Y). Atan2 gives radians, converted below to degrees in the range -180 to 180.
       	float angle = 0;
     if (CurrentIgnoredAxisISZ())
      {	
	angle = (float)Math.Atan2((double)(targetpos.Y - this._body.Position.Y), 
	(double)(targetpos.X - this._body.Position.X));
	
       }
	    
       else
       {
	angle = (float)Math.Atan2((double)(targetpos.Y - this._body.Position.Y), 
	(double)(targetpos.Z - this._body.Position.Z));
       }
	 
	float result = MathHelper.ToDegrees(angle);
	    
	// These are the distances from the aim angle to each fixed launch angle. Both 180 and -180 are
	// listed, so aims near either end of the range match a backward shot.
	float[] directions = new float[7] {
	Math.Abs(result - (0)),
	Math.Abs(result - (-180)),
	Math.Abs(result - (180)),
	Math.Abs(result - (45)),
	Math.Abs(result - (135)),
	Math.Abs(result - (-150)),
	Math.Abs(result - (-30))
	};

	int closest = int.MaxValue;
	float closestdist = float.MaxValue;

	// The strict comparison gives ties to the lower index. Example: an aim of 100 degrees gives
	// distances 100, 280, 80, 55, 35, 250, 130, so index 4 (135) wins.
	for (int i = 0; i < directions.Length; i++)
	    {
		if (directions[i] < closestdist)
		{
		closest = i;
		closestdist = directions[i]; 
		}
	    }
      // targetpos becomes a direction built from the camera's right vector for this robot. Up is
      // added for the 45 and 135 slots, and 0.4 of Down for the -30 and -150 slots.
      switch(closest)
      {
      case 0:
		targetpos = (MM25DGame.Instance.Camera.Right(this));
		break;
      
		case 1:
		targetpos = -(MM25DGame.Instance.Camera.Right(this));
		break;
		    
		case 2:
		targetpos = -(MM25DGame.Instance.Camera.Right(this));
		break;
		    
		case 3:
		targetpos = (MM25DGame.Instance.Camera.Right(this)) + Vector3.Up;
		break;
		    
		case 4:
		targetpos = (-MM25DGame.Instance.Camera.Right(this)) + Vector3.Up;
		break;		   
		    
		case 5:
		targetpos = (-MM25DGame.Instance.Camera.Right(this)) + Vector3.Down*0.4f;
		break;
		    
		case 6:
		targetpos = (MM25DGame.Instance.Camera.Right(this)) + Vector3.Down*0.4f;
		break;
      }
		
		InvertMovement();
		
		// In every branch below, the projectile spawns 5 units above the body position.
		Vector3 center = new Vector3 (0.0f, 4.5f, 0.0f);
		
		if(CurrentIgnoredAxisISZ())
		{
		    if(_sprite.MirrorHz)
		    {
			center = new Vector3 (0, 5, 0f);
		    }
		    else
		    {
			center = new Vector3 (0.0f, 5, 0f);
		    }
		}
		else
		{
		if(_sprite.MirrorHz)
		    {
			center = new Vector3 (0.0f, 5, 0f);
		    }
		    else
		    {
			center = new Vector3 (0.0f, 5, 0f);
		    }
		}

		// The projectile's Shoot normalises targetpos, so only its direction sets the velocity.
		MummiraProjectile p = new MummiraProjectile (_sprite.Body.Position + center, 0.0f, Sprite.RotateZ,this);							
	    
		p.Shoot (_sprite.Body.Position, targetpos);
   }
	    
		public override float TakeDamage (damageID did, float damage)
		{
			return base.TakeDamage (did, damage);
		}
		
		public override void Kill ()
		{
		// A random power-up drop is spawned at the body position before base.Kill runs.
		PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
		base.Kill ();
		}
    }

    /// <summary>
    /// The head thrown by Mummira flies straight and leaves an explosion when its lifetime ends or
    /// it is terminated.
    /// </summary>
    public class MummiraProjectile : Projectile
    {
	private Vector3 startpos;
	private Vector3 origin;
	private Vector3 endpos = Vector3.Zero;
	private float SPEED = 80;
		
	public MummiraProjectile(Vector3 position, float init, bool ZAxis, Robot owner)
	: base(new Sphere(position, 3.75f), damageID.MUMMIRA, ZAxis, owner)	
	{   
	    // Damage is 2 and the lifetime limit is 1.5 seconds of scaled time. The sphere is built
	    // with radius 3.75 and then widened to 4.
	    GetsDestroyed = false;
	    Damage = 2;
	    _maxLifeTime = 1.5f;
	    startpos = position;
	    (Body as Sphere).Radius = 4f;
	    TextureResizeFactor = 0.30f;
	    
	    this.AnimationSet = Globals.AnimationSets["Mummira"];
	    setAnimationSequence("Head",false, 0, 0.0f, -1, true);
	    CenterOffsetY = -14.0f;
	    if (!ZAxis)
		MirrorHz = owner.Sprite.MirrorHz;
	    else
		MirrorHz = owner.Sprite.MirrorHz;
	    Body.CollisionInformation.CollisionRules.Group =  CollisionDefinitions.CollisionGroups.EWeapons; 
	}
	
        public override void Shoot (Vector3 Position, Vector3 target)
        {
	    origin = Position;
	    Vector3 direction = target;
	    direction.Normalize();
	    // Velocity is the normalised target times 80, scaled by Globals.speedPlayer. Position is
	    // only stored in origin and does not affect the flight.
	    _body.LinearVelocity = (direction) * SPEED*Globals.speedPlayer;
        }
		
	    public override void Update (GameTime gameTime)
	    {  
		// Lifetime advances in seconds scaled by Globals.speedPlayer, so the 1.5 limit stretches
		// when the factor is below 1.
		_lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds*Globals.speedPlayer;
		
		if (_lifeTime >= _maxLifeTime || _terminate)
		    Remove ();
		  
		base.Update (gameTime);
		  
	    }

		public override void Remove ()
		{
		    // Every removal spawns an explosion effect, oriented NB or DEPTH depending on RotateZ.
		    new ExplosionEffect (Body.Position,
			ExplosionEffect.ExplosionType.ExplosionRobot,
			RotateZ == false ? Orientation.NB : Orientation.DEPTH,
			0);
		    base.Remove ();
		}
    }
}
