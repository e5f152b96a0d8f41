/*
 * Drives a ground enemy that waits hidden, then rises, fires a spread of three shots, walks for a
 * while and hides again. Update steps a NeoMetallState machine with one countdown, _elapsedTime,
 * in scaled milliseconds. Each transition sets the next state, its animation and the countdown.
 * The collision group is InvincibleEnemies while hidden and NCEnemies while exposed. TakeDamage
 * ignores hits while IDLE and turns a TORNADOSHOT into an upward launch instead of damage.
 * NeoMetallProjectile flies straight without gravity, and its Update rewrites the velocity every
 * frame from a stored direction and speed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.CollisionRuleManagement;
using MM25DContentLibBase;

namespace MM25D
{
    public class NeoMetall: Robot
    {
        float _elapsed = 0.0f;
        /// <summary>
        /// This is the distance to the closest player, in world units, that makes an idle NeoMetall
        /// rise.
        /// </summary>
        private float DISTANCETOACTIVATE = 50;
        private float SPEED = 50;
        private CharacterController _body;
	/// <summary>
	/// Chosen when rising. True gives a positive movement value before the axis and inversion are
	/// applied.
	/// </summary>
	private bool dir = false;
	/// <summary>
	/// Countdowns in milliseconds of scaled time: the pause after shooting, the cooldown while
	/// hidden, and the walking duration.
	/// </summary>
	private float ShootingTime = 1000;
        private float IdleTime = 2000;
        private float WalkingTime = 1000;
	
	private SpawnableParameters_Default _parameters;
	
	private NeoMetallState state = NeoMetallState.IDLE;
        private float _elapsedTime = 0;

        public NeoMetall() : base()
        {
	    
	    state = NeoMetallState.IDLE;
	    
        _className = "NeoMetall";
        _life = 1;
	
	// Subtracted from the velocity on every frame without support; it is not scaled by frame time.
	AdditionalGravity = new Vector3(0,6.5f,0);
        
	this.damageID = MM25D.damageID.NEOMETALL;
	damageVal = 4.0f;
        }
	
	public override void Init(SpawnableParametersBase parameters)
	{
		// This is null when the parameters are not a SpawnableParameters_Default.
		_parameters = parameters as SpawnableParameters_Default;
		_body = new CharacterController (parameters.Position, 8, 10, 5, 1.0f, 40, CollisionDefinitions.CollisionGroups.NCEnemies, this);
		UniqueName = parameters.UniqueName;

		MM25DGame.Instance.PhysicsSystem.Add(_body);

		_sprite = new SpriteObject (_body.Body);
		_sprite.CenterOffsetY = -48f;
		_sprite.TextureResizeFactor = 0.3f;
		
		_sprite.AnimationSet = Globals.AnimationSets[_className];

		_sprite.setAnimationSequence ("Idle", false, 0, 0.0f, -1,true);
		
	
		// Keeps the body on the +Z-normal plane through its spawn position.
		popjZ = new PointOnPlaneJoint(_body.Body, null, _body.Position, new Vector3(0,0,1),_body.Position);
		MM25DGame.Instance.PhysicsSystem.Add(popjZ);
		
		if(parameters.XAxisBounded)
			SetAxis(Orientation.DEPTH);

		setInvertMovement(parameters.inverted);

		EntityTag et = new EntityTag();
		et.Owner = this; //this for the class robot
		_body.Body.Tag = et;
		
		MM25DGame.Instance.Components.Add(this);
		// Starts in InvincibleEnemies to match the initial IDLE state.
		_body.Body.CollisionInformation.CollisionRules.Group =  CollisionDefinitions.CollisionGroups.InvincibleEnemies; 
	}
	
	public override void Deactivate (object sender)
	{
	  if (DistanceToClosestPlayer() > distanceDeActivate) {
	    Remove();
	}
	}
	
	public bool isOnGround()
	{
	    return _body.SupportFinder.HasSupport;
	}

	public override void Update (GameTime gameTime)
		{
	  // Deactivate removes it once the closest player is farther than distanceDeActivate.
	  Deactivate(null);
	  base.Update (gameTime);
	  
	  // While MoveUp returns true, gravity, the state machine and MakeDamage are all skipped for
	  // this frame.
	  if(MoveUp())
	      return;

	  // gravity
	  if (!_body.SupportFinder.HasSupport)
	      _body.Body.LinearVelocity -= AdditionalGravity;
	    
	  // The countdown stops once it reaches zero or below rather than running further negative.
	  if (_elapsedTime > 0)
	    _elapsedTime -= gameTime.ElapsedGameTime.Milliseconds*Globals.speedPlayer;
	    
	  // Rising is triggered by the closest player, but the facing below is taken from Players[0].
	  // Example: with Z ignored, body X 5 and that player's X 12 set dir to true.
	  if(DistanceToClosestPlayer() < DISTANCETOACTIVATE && state == NeoMetallState.IDLE && _elapsedTime <= 0)
	    {
		_body.Body.CollisionInformation.CollisionRules.Group =  CollisionDefinitions.CollisionGroups.NCEnemies;
		dir = false;
		state = NeoMetallState.RISING;
		Sprite.setAnimationSequence("Rise",false,0,0.0f,-1,true);
		if(CurrentIgnoredAxisISZ())
		{
		  if( _body.Position.X <= MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.X)
		      dir = !dir;
		}
		else
		{
		    if(_body.Position.Z <= MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.Z)
		      dir = !dir;
		}
		
		// MirrorHz ends up as dir exclusive-or InvertMovement(). Dir true without inversion gives
		// true, and inversion flips it.
		if(dir)
	    {
	    if(InvertMovement())
			    _sprite.MirrorHz = false;
			else
			    _sprite.MirrorHz = true;
	    }
	    else
	    {
	    if(InvertMovement())
			    _sprite.MirrorHz = true;
			else
			    _sprite.MirrorHz = false;
	    }
	    }
		
	    
	  // Shots fire when Rise reaches frame 1. This happens only once per cycle because the state
	  // leaves RISING in the same step.
	  if(state == NeoMetallState.RISING && Sprite.currentFrame == 1)
	  {
	    state = NeoMetallState.SHOOTING;
	    AudioPlayer.PlaySfx("sniperarmor_shoot");
	    NeoMetallProjectile p = new NeoMetallProjectile (_sprite.Body.Position, 0.0f, Sprite.RotateZ,this);
	    NeoMetallProjectile p1 = new NeoMetallProjectile (_sprite.Body.Position, 0.0f, Sprite.RotateZ,this);
	    NeoMetallProjectile p2 = new NeoMetallProjectile (_sprite.Body.Position, 0.0f, Sprite.RotateZ,this);
	    // Side shots aim 0.5 above and below the straight shot before Shoot normalises them. The
	    // base direction is positive camera right when MirrorHz and Invert differ, and negative
	    // when they match.
	    float discrepancy = 0.5f;
	    if(Sprite.MirrorHz)
	    {
	      if(Sprite.Invert)
	      {
		p.Shoot (_sprite.Body.Position, -(MM25DGame.Instance.Camera.Right(this)));
		p1.Shoot (_sprite.Body.Position, -(MM25DGame.Instance.Camera.Right(this))+new Vector3(0,discrepancy,0));
		p2.Shoot (_sprite.Body.Position, -(MM25DGame.Instance.Camera.Right(this))+new Vector3(0,-discrepancy,0));
	      }
	      else
	      {
		p.Shoot (_sprite.Body.Position, (MM25DGame.Instance.Camera.Right(this)));
		p1.Shoot (_sprite.Body.Position, (MM25DGame.Instance.Camera.Right(this)+new Vector3(0,discrepancy,0)));
		p2.Shoot (_sprite.Body.Position, (MM25DGame.Instance.Camera.Right(this)+new Vector3(0,-discrepancy,0)));
	      }
	    }
	    else
	    {
	      if(Sprite.Invert)
	      {
		p.Shoot (_sprite.Body.Position, (MM25DGame.Instance.Camera.Right(this)));
		p1.Shoot (_sprite.Body.Position, (MM25DGame.Instance.Camera.Right(this)+new Vector3(0,discrepancy,0)));
		p2.Shoot (_sprite.Body.Position, (MM25DGame.Instance.Camera.Right(this)+new Vector3(0,-discrepancy,0)));
	      }
	      else
	      {
		p.Shoot (_sprite.Body.Position, -(MM25DGame.Instance.Camera.Right(this)));
		p1.Shoot (_sprite.Body.Position, -(MM25DGame.Instance.Camera.Right(this))+new Vector3(0,discrepancy,0));
		p2.Shoot (_sprite.Body.Position, -(MM25DGame.Instance.Camera.Right(this))+new Vector3(0,-discrepancy,0));
	      }
	    }
	      // The 1000 ms pause runs before walking starts.
	      _elapsedTime = ShootingTime;
	  }
	  if(state == NeoMetallState.SHOOTING && _elapsedTime <= 0)
	  {
	    Sprite.setAnimationSequence("Walk",false,0,0.0f,-1,true);
	    _elapsedTime = WalkingTime;
	    state = NeoMetallState.RUNNING;
	    _elapsedTime = WalkingTime;
	  }
	  // This check comes before the movement block, so on the frame the walk ends, the horizontal
	  // velocity zeroed here is not set again.
	  if(state == NeoMetallState.RUNNING && _elapsedTime <= 0)
	  {
	     _body.Body.CollisionInformation.CollisionRules.Group =  CollisionDefinitions.CollisionGroups.InvincibleEnemies;
	      state = NeoMetallState.IDLE;
	     _body.Body.LinearVelocity = new Vector3(0,_body.Body.LinearVelocity.Y,0);
	     // Hide plays with Idle queued after it, and IdleTime becomes the cooldown before the next
	     // rise.
	     Sprite.setAnimationSequence("Hide",false,0,0.0f,-1,true);
	     Sprite.setNextAnimationSequence("Idle");
	     _elapsedTime = IdleTime;
	    
	  }
	  if(state == NeoMetallState.RUNNING)
	  {
	  
	      // direction of movement
	      Vector2 movement = new Vector2(SPEED, 0) * (dir ? 1 : -1);

	      // Only the axis that is not ignored carries the walk speed of 50. The current Y velocity
	      // is kept so falling and added gravity still act.
	      if (CurrentIgnoredAxisISZ()) // face the X horizontal axis
	      { // set the X and Y speed of the body
		  if (InvertMovement())
		  { // inverted movement
		      _body.Body.LinearVelocity = new Vector3(-movement.X, _body.Body.LinearVelocity.Y, 0);
		  }
		  else
		  { // normal, not inverted movement
		      _body.Body.LinearVelocity = new Vector3(movement.X, _body.Body.LinearVelocity.Y, 0);
		  }
	      }
	      else // face the Z horizontal axis
	      { // set the Z and Y speed of the body
		  if (InvertMovement())
		  {// inverted movement
		      _body.Body.LinearVelocity = new Vector3(0, _body.Body.LinearVelocity.Y, movement.X);
		  }
		  else
		  { // normal, not inverted movement
		      _body.Body.LinearVelocity = new Vector3(0, _body.Body.LinearVelocity.Y, -movement.X);
		  }
	      }
		  
	  }
	  // Kill does not return, so the rest of this update still runs afterwards.
	  if(_life <= 0)
	  {
	    Kill ();
	  }
	 
	  _elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
	  // MakeDamage runs on every update that reaches this point, in any state.
	  MakeDamage();
	  
	}
	
	public override void Kill ()
	{
	    PowerUp.BasicRandomDrop( _body.Position, _sprite.RotateZ);
	    base.Kill ();
	}
	
	public override float TakeDamage (damageID did, float damage)
	{
		// A TORNADOSHOT on an exposed NeoMetall deals no damage. Instead it stops the body, moves
		// the sprite offset and sets IsGoingUp.
		if(did == damageID.TORNADOSHOT && state != NeoMetallState.IDLE)
		    {
			Sprite.CenterOffsetY = 42.0f;
			Sprite.Body.LinearVelocity = Vector3.Zero;
			IsGoingUp = true;
			return 0;
		    }
		  // While hidden, every other hit deals 0.
		  if(state == NeoMetallState.IDLE)
		      return 0;
		return base.TakeDamage (did, damage);
	}
    }
    
     /// <summary>
     /// Enemy shot that flies straight with gravity disabled.
     /// </summary>
     public class NeoMetallProjectile : Projectile
    {
	private Vector3 startpos;
	private Vector3 origin;
	private Vector3 endpos = Vector3.Zero;
	private Vector3 direction;
        private float SPEED = 60;
	
		
	public NeoMetallProjectile(Vector3 position, float init, bool ZAxis, Robot owner)
	: base(new Sphere(position, 2f), damageID.NEOMETALL, ZAxis, owner)	
	{   
	  
	    Damage = 2;
	    // With gravity off, the shot stays on its aimed line.
	    _body.IsAffectedByGravity = false;
	    _maxLifeTime = 1.5f;
	    startpos = position;
	    TextureResizeFactor = 0.30f;
	    
	    this.AnimationSet = Globals.AnimationSets["EnemyProjectile"];
	    setAnimationSequence("buster",false, 0, 0.0f, -1, true);
	    CenterOffsetY = -7.5f;
	    Body.CollisionInformation.CollisionRules.Group =  CollisionDefinitions.CollisionGroups.EWeapons; 
	}
	
         public override void Shoot (Vector3 Position, Vector3 target)
        {
	    origin = Position;
	    direction = target;
	    direction.Normalize();
	    // This sets an unscaled speed of 60 at once. While isActive, Update then replaces it each
	    // frame with direction times SPEED times Globals.speedPlayer.
	    _body.LinearVelocity = (direction) * 60;
        }
         
         /// <summary>
         /// Only direction and speed are set here. The velocity is applied by the next Update that
         /// finds the shot active.
         /// </summary>
         public void Shoot (Vector3 Position, Vector3 direction, float Speed)
	 {
	  origin = Position;
	  this.direction = direction;
	  this.direction.Normalize();
	  SPEED = Speed;
	 }
		
	    public override void Update (GameTime gameTime)
	    {  
		_lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds*Globals.speedPlayer;
		
		// && binds before ||, so removal needs the lifetime to be over and the shot off screen, or
		// happens at once when _terminate is set.
		if (_lifeTime >= _maxLifeTime && OnScreen() == false|| _terminate == true)
		    Remove ();
		
		if(isActive)
		  _body.LinearVelocity = (direction) * SPEED*Globals.speedPlayer;
 
		base.Update (gameTime);
		  
	    }
    }
}
