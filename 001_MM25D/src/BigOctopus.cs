#region File Description
/*
 * File 'BigOctopus.cs'															*/
#endregion
using System;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using MM25DContentLibBase;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
	/// <summary>
	/// Runs a boss that slides from a start point to an end point, then loops through a timed
	/// cycle: it blinks, grows four crossed laser beams, glances toward a randomly chosen
	/// direction, spins the beams and its body almost a full turn in that direction and then
	/// shrinks the beams. Update drives the cycle from _state, with all timers counted in
	/// milliseconds scaled by Globals.speedPlayer. The beams kill a player robot on contact, and a
	/// separate box body takes hits through TakeDamage. Kill removes every mesh and body and
	/// activates the components named in the spawn parameters. Init must run before the object is
	/// added to the game components, and the constructor needs a StageScreen to be open already.
	/// </summary>
	public class BigOctopus : Robot
	{
		/// <summary>
		/// The cycle runs MOVINGINTOPLACE once, then IDLE, IDLELASER, LOOKING, PREROTATING,
		/// ROTATING, ENDROTATING and POSTROTATING, and returns to IDLE.
		/// </summary>
		private enum BOState
		{
			MOVINGINTOPLACE,
			IDLE,
			IDLELASER,
			LOOKING,
			PREROTATING,
			ROTATING,
			ENDROTATING,
			POSTROTATING
		}

		
		/// <summary>
		/// All durations are in milliseconds of scaled time, because every state adds
		/// ElapsedGameTime.Milliseconds times Globals.speedPlayer to _timeElapsed before comparing.
		/// </summary>
		public float TIMETOREACHPOSITION = 2000;
		public float TIMEROTATION = 8000;
		public float TIMEENDROTATION = 1000;
		public float TIMEPOSTROTATION = 1000;
		public float TIMEIDLE = 2000;
		public float TIMEPOSTIDLELASER = 500;
		public float TIMEIDLELASER = 1000;
		public float TIMELOOKING = 2000;
		public float TIMEPREROTATING = 1000;
		public float DEGREESPREROTATION = 10;
		public float ACCELERATIONTIME = 1200;
		/// <summary>
		/// Angle added to rotationx on each fixed step at full spin; ENDROTATING slows this to a
		/// quarter, which is 0.1625 at the default.
		/// </summary>
		public float LASERSPEED = .65f;
		
		
		/// <summary>
		/// Left unassigned, so it starts at MOVINGINTOPLACE, the enum's first value (0).
		/// </summary>
		BOState _state;
		
		/// <summary>
		/// Hit box that takes player shots. It is added to the physics system only when the move
		/// into place ends, which is why Remove checks for it first.
		/// </summary>
		BEPUphysics.Entities.Prefabs.Box _body;
		
		/// <summary>
		/// Time spent in the current state; each state transition resets it to 0.
		/// </summary>
		float _timeElapsed;
		/// <summary>
		/// Fixed-step accumulator for the spinning states, so that rotation advances once per
		/// MM25DGame.GameTick rather than once per frame.
		/// </summary>
		float _timeACCELERATION;
		
		/// <summary>
		/// how Big Octopus originally looks
		/// </summary>
		Stage.ModelInfo modelInfo;
		
		Stage.ModelInfo laserInfo;
		/// <summary>
		/// The model itself
		/// </summary>
		MeshObject _mobody;
		/// <summary>
		/// The four beams share one model and are kept 90 apart in rotation, so together they form
		/// a cross.
		/// </summary>
		MeshObject laser1;
		MeshObject laser2;
		MeshObject laser3;
		MeshObject laser4;
		
		
		/// <summary>
		/// Stage found by the constructor and used by Init and SetupMesh to look up models and
		/// build meshes.
		/// </summary>
		Stage _s;
		
		SpawnableParameters_BigOctopus _parameters;
		
		//index
		//0 is default
		//1 is look right
		//2 is look left
		//3 is first blink
		//4 is second blink
		Texture2D[] eyes;

		/// <summary>
		/// Chosen at random at the end of IDLELASER; it sets both the spin direction and which look
		/// texture LOOKING shows.
		/// </summary>
		bool rotateClockwise;
		/// <summary>
		/// Current spin step; it is set in PREROTATING and ENDROTATING, and ROTATING reuses the
		/// value PREROTATING left.
		/// </summary>
		float speed;
		/// <summary>
		/// Spin angle given to SetRotation; it runs from 0 to plus or minus 360 and is reset to 0
		/// in IDLE.
		/// </summary>
		float rotationx;
		
		/// <summary>
		/// Cleared by TakeDamage; Update then hides every mesh for one update, which makes a hit
		/// flicker.
		/// </summary>
		bool render = true;
		
		public BigOctopus() 
		{
			// load textures here so they wont load multiple times
			eyes = new Texture2D[5];
			eyes[0] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Textures/SingleModels/OctopusBattery");
			eyes[1] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Textures/SingleModels/OctopusBattery_look_right");
			eyes[2] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Textures/SingleModels/OctopusBattery_look_left");
			eyes[3] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Textures/SingleModels/OctopusBattery_blink_1");
			eyes[4] = MM25DGame.Instance.Content.Load<Texture2D>("Content/Textures/SingleModels/OctopusBattery_blink_2");
			_className = "BigOctopus";
			_life = 35;
			// If several StageScreens are open, the last one listed wins; with none, _s stays null
			// and Init fails on its first model lookup.
			foreach (GameScreen gs in MM25DGame.ScreenManager.GetScreens())
				if (gs is StageScreen)
					_s = (gs as StageScreen).stage;
			
			// The 35 set above is also the full life that TakeDamage checks for the one-hit
			// achievement.
			damageID = damageID.BIGOCTOPUS;
			damageVal = 10;
		}
		/// <summary>
		/// Method to initalize the entity
		/// Use for spawning all the entities in the same manner
		/// </summary>
		public override void Init(SpawnableParametersBase parameters)
		{
			// The as-cast gives null for any other parameter type, and the later reads of endPos
			// and startPos would then throw.
			_parameters = parameters as SpawnableParameters_BigOctopus;
			UniqueName = parameters.UniqueName;
			modelInfo = _s.GetSingleModel("OctopusBattery");
			
			laserInfo = _s.GetSingleModel("quickman_laser");
			_mobody = SetupMesh( modelInfo );
			
			StageScreen.Instance.stage.SetActivatable(this, UniqueName);
			
			// Multipliers per weapon; any weapon not listed is applied at 1. For example, one
			// SEARCHSNAKE hit of 1 becomes 35 and empties full life.
			damageChart.Add(damageID.SHADOWBLADE, 5);
			damageChart.Add(damageID.SEARCHSNAKE, 35);
			damageChart.Add(damageID.PHARAOHSHOTS, 1.5f);
			damageChart.Add(damageID.PHARAOHSHOTM, 2);
			damageChart.Add(damageID.PHARAOHSHOTL, 2);
			damageChart.Add(damageID.STARCRASH, 1);
			damageChart.Add(damageID.QUICKBOOMERANG, 1);
			damageChart.Add(damageID.TORNADOSHOT, .25f);
			damageChart.Add(damageID.LASERTRIDENT, 1f);


			_mobody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
			// The hit box is created at endPos, the place the body slides to, so it matches where
			// the boss settles.
			_body = new BEPUphysics.Entities.Prefabs.Box( _parameters.endPos , 16, 16, 16);
			_body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
			EntityTag tag = new EntityTag();
			tag.Owner = this;
			tag.Type = EntityTag.EntityType.BigOctopus;
			_body.Tag = tag;
			
			laser1 = SetupMesh(laserInfo);
			laser2 = SetupMesh(laserInfo);
			laser3 = SetupMesh(laserInfo);
			laser4 = SetupMesh(laserInfo);
			_mobody.SetRotation(new Vector3(0, 90, 0));
			
			// This is only a starting spot; Update moves every beam to the body plus (1, 0, 0)
			// each frame.
			laser1.Body.Position = _mobody.Body.Position;
			laser2.Body.Position = _mobody.Body.Position;
			laser3.Body.Position = _mobody.Body.Position;
			laser4.Body.Position = _mobody.Body.Position;
			
			laser1.Scale = new Vector3(0.5f, 0.5f, 0.5f);
			laser2.Scale = new Vector3(0.5f, 0.5f, 0.5f);
			laser3.Scale = new Vector3(0.5f, 0.5f, 0.5f);
			laser4.Scale = new Vector3(0.5f, 0.5f, 0.5f);
			
			
			// Only the beams get this handler, so touching the body mesh or the hit box does not
			// kill the player.
			laser1.Body.CollisionInformation.Events.ContactCreated += Events_ContactCreated;
			laser2.Body.CollisionInformation.Events.ContactCreated += Events_ContactCreated;
			laser3.Body.CollisionInformation.Events.ContactCreated += Events_ContactCreated;
			laser4.Body.CollisionInformation.Events.ContactCreated += Events_ContactCreated;
			
			_timeElapsed = 0;
			
			// Update only starts to run once this is added, so all the setup above must come
			// first.
			MM25DGame.Instance.Components.Add( this );
		}

		void Events_ContactCreated(EntityCollidable sender, BEPUphysics.Collidables.Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair, BEPUphysics.CollisionTests.ContactData contact)
		{
			if ( !(other is EntityCollidable) )
				return;
			EntityCollidable ec = other as EntityCollidable;
			// Kills only entities tagged PlayerRobot and skips any collidable without an entity or
			// an EntityTag.
			if ( ec.Entity != null && ec.Entity.Tag is EntityTag && ( ec.Entity.Tag as EntityTag ).Type == EntityTag.EntityType.PlayerRobot )
		    {
		        ( (Robot)( ec.Entity.Tag as EntityTag ).Owner ).Kill();
		    }
		}
		
		/// <summary>
		/// Setup Mesh
		/// </summary>
		MeshObject SetupMesh( Stage.ModelInfo piece )
		{
			
			
			 Matrix modelTransform = piece.Model.Root.Transform;
			
            Matrix[] transforms = new Matrix[piece.Model.Bones.Count];
            piece.Model.CopyAbsoluteBoneTransformsTo(transforms);
				// Sizes the physics box from the bounding box stored in the first mesh's Tag, so
				// the model must carry one there.
				BoundingBox bbox = (BoundingBox)piece.Model.Meshes[0].Tag;
				Vector3 bsize = bbox.Max - bbox.Min;
				MeshObject mo = new MeshObject(piece.Model.Meshes[0], new BEPUphysics.Entities.Prefabs.Box(Vector3.Zero, bsize.X, bsize.Y, bsize.Z), _s);
				// Kinematic, so the box moves only through code and is not pushed by collisions.
				mo.Body.BecomeKinematic();
				mo.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
				EntityTag newET = new EntityTag();
				// The tag's owner is the mesh object, not the boss; only the hit box tag points
				// back to the boss.
				newET.Owner = mo;
				newET.Type = EntityTag.EntityType.BigOctopus;
				mo.Body.Tag = newET;
				MM25DGame.Instance.PhysicsSystem.Add(mo.Body);
				return mo;
            
		}
		
		public override float TakeDamage( damageID did, float damage )
		{
			float multiplier = ( damageChart.ContainsKey( did ) ? damageChart[ did ] : 1 );
			float lifeOriginal = _life;
			// Damage is rounded up to a whole number: a hit of 0.3 scaled by 1.5 gives 0.45, which
			// counts as 1.
			int newDam = (int)Math.Ceiling(damage * multiplier);
			// The upper bound is the current life, so a negative result can never heal, and the
			// lower bound stops life at 0.
			_life = MathHelper.Clamp( _life - newDam, 0 , _life );
			
			// Requiring lifeOriginal > 0 makes Kill run only on the hit that empties life, not on
			// later hits.
			if ( _life <= 0 && lifeOriginal > 0)
			{
				// The achievement shows only when one SEARCHSNAKE hit takes the boss from full
				// life (35) to 0.
				if ( did == damageID.SEARCHSNAKE && lifeOriginal == 35 )
				{
					AchievementNotification.ShowNotification( (int)Achievement.SnakeZeroHits );
				}
				Kill();
			}
			render = false;
			return this.Life;
		}
		/// <summary>
		/// Same as the other overload, except the scaled damage is not rounded, so fractional hits
		/// such as TORNADOSHOT at .25 lower life by exactly that amount.
		/// </summary>
		public override float TakeDamage(damageID did, float damage, object o)
		{
			float lifeOriginal = _life;
			float multiplier = ( damageChart.ContainsKey( did ) ? damageChart[ did ] : 1 );
			_life = MathHelper.Clamp( _life - damage * multiplier, 0 , _life );
			
			if ( _life <= 0 && lifeOriginal > 0)
			{
				if ( did == damageID.SEARCHSNAKE && lifeOriginal == 35 )
				{
					AchievementNotification.ShowNotification( (int)Achievement.SnakeZeroHits );
				}
				Kill();
			}
			render = false;
			return this.Life;
		}
		
		public override void Update( GameTime gameTime )
		{
			// A hit hides everything for one update and sets render back; the next update shows
			// everything again.
			if(render == false && _mobody.Visible == true)
			{
				_mobody.Visible = false;
				laser1.Visible = false;
				laser2.Visible = false;
				laser3.Visible = false;
				laser4.Visible = false;
				render = true;
			}
			else
			{
				_mobody.Visible = true;
				laser1.Visible = true;
				laser2.Visible = true;
				laser3.Visible = true;
				laser4.Visible = true;
			}
			laser1.Body.Position = _mobody.Body.Position + new Vector3(1, 0, 0);
			laser2.Body.Position = _mobody.Body.Position + new Vector3(1, 0, 0);
			laser3.Body.Position = _mobody.Body.Position + new Vector3(1, 0, 0);
			laser4.Body.Position = _mobody.Body.Position + new Vector3(1, 0, 0);
			switch ( _state )
			{
				case BOState.MOVINGINTOPLACE:
					// Example: with speedPlayer 1 and 16 ms frames, the slide ends after about 125
					// updates at the default 2000 ms.
					_timeElapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
					if (_timeElapsed >= TIMETOREACHPOSITION)
					{
						_state = BOState.IDLE;
						// Time is clamped to the full duration before the lerps below, so the last
						// frame lands exactly on endPos.
						_timeElapsed = TIMETOREACHPOSITION;
						// The hit box joins physics only after arrival, so the boss cannot be hit
						// while it slides in.
						MM25DGame.Instance.PhysicsSystem.Add( _body );
						
					}
					float posx, posy, posz;
					posx = MathHelper.Lerp(_parameters.startPos.X, _parameters.endPos.X, _timeElapsed / TIMETOREACHPOSITION);
					posy = MathHelper.Lerp(_parameters.startPos.Y, _parameters.endPos.Y, _timeElapsed / TIMETOREACHPOSITION);
					posz = MathHelper.Lerp(_parameters.startPos.Z, _parameters.endPos.Z, _timeElapsed / TIMETOREACHPOSITION);
					
					_mobody.Body.Position = new Vector3(posx, posy, posz);
					//Just a safety measure to make sure idle properly sets the timers.
					if(_state == BOState.IDLE)
						_timeElapsed = 0;
					break;
				case BOState.IDLE:
					// The beams shrink to a thin stub here, and rotationx goes back to 0, which
					// looks the same as the 360 reached at the end of the spin.
					rotationx = 0;
					_body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
					laser1.Scale = new Vector3(0.5f, 1, 1f);
					laser2.Scale = new Vector3(0.5f, 1, 1f);
					laser3.Scale = new Vector3(0.5f, 1, 1f);
					laser4.Scale = new Vector3(0.5f, 1, 1f);
					
					_timeElapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
					
					// Blink between 1000 and 1270 ms: the blink_1, blink_2 and blink_1 textures
					// show in 90 ms windows, and then the default eyes return.
					if (_timeElapsed >= 1000)
					{
						//After around 1 animation cycle this will now run
						if(_timeElapsed <= 1090)
						{
							_mobody.ChangeAllTextures(eyes[3]);
						}
						else if(_timeElapsed <= 1180)
						{
							_mobody.ChangeAllTextures(eyes[4]);
						}
						else if(_timeElapsed <= 1270)
						{
							_mobody.ChangeAllTextures(eyes[3]);
						}
						if(_timeElapsed > 1270)
						{
							_mobody.ChangeAllTextures(eyes[0]);
						}
					}
					
					// With TIMEIDLE at or below 1270, the blink is cut short when the state
					// changes.
					if (_timeElapsed >= TIMEIDLE)
					{
						_state = BOState.IDLELASER;
						AudioPlayer.PlaySfx("quick_beam");
						_timeElapsed = 0;
					}
					break;
				case BOState.IDLELASER:
					_timeElapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
						
					// The lerp is not clamped: an update ending at 1010 ms of a 1000 ms grow gives
					// 50.5, not 50.
					float laserT = MathHelper.Lerp(0, 50, _timeElapsed / TIMEIDLELASER );
					
					laser1.Body.Width = laserT;
					laser2.Body.Width = laserT;
					laser3.Body.Width = laserT;
					laser4.Body.Width = laserT;
					
					laser1.Scale = new Vector3(0.5f, 1, laserT);
					laser2.Scale = new Vector3(0.5f, 1, laserT);
					laser3.Scale = new Vector3(0.5f, 1, laserT);
					laser4.Scale = new Vector3(0.5f, 1, laserT);
					
					// The collision length grows ten times the scale value, so the hit area
					// reaches 500 at full size.
					laser1.Body.Length = laserT*10;
					laser2.Body.Length = laserT*10;
					laser3.Body.Length = laserT*10;
					laser4.Body.Length = laserT*10;
					
					rotationx = 0;
					
					laser1.SetRotation(new Vector3 (rotationx, 0, 0));
					laser2.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (90, 0, 0));
					laser3.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (180, 0, 0));
					laser4.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (270, 0, 0));
					
					if (_timeElapsed >= TIMEIDLELASER)
					{
						// An even 50/50 pick between the two spin directions.
						rotateClockwise = new Random().Next(2) == 0 ? true : false;
						_state = BOState.LOOKING;
						_timeElapsed = 0;
					}
					
					break;
				case BOState.LOOKING:
					_timeElapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
					if(_timeElapsed <= 90)
					{
						_mobody.ChangeAllTextures(eyes[3]);
					}
					else if(_timeElapsed <= 180)
					{
						_mobody.ChangeAllTextures(eyes[4]);
					}
					else if(_timeElapsed <= 270)
					{
						_mobody.ChangeAllTextures(eyes[3]);
					}
					// After the 270 ms blink the eyes look one way: a counter-clockwise spin shows
					// eyes[1] and a clockwise spin shows eyes[2].
					if(_timeElapsed > 270)
					{
						if(!rotateClockwise)
						{
							_mobody.ChangeAllTextures(eyes[1]);
						}
						else
						{
							_mobody.ChangeAllTextures(eyes[2]);
						}
					}
						
						if (_timeElapsed >= TIMELOOKING)
						{
							_state = BOState.PREROTATING;
							_timeACCELERATION = 0;
							_timeElapsed = 0;
							// Default eyes are restored as the spin starts, and both timers start
							// from 0.
							_mobody.ChangeAllTextures(eyes[0]);
						}
						break;
					
				case BOState.PREROTATING:
					_timeElapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
					// _timeElapsed already includes speedPlayer, so dividing by ACCELERATIONTIME
					// times speedPlayer gives a ramp of about 1200 real ms. For example, at
					// speedPlayer 1 and 600 ms, the speed is 0.325.
					speed = MathHelper.Lerp(0, LASERSPEED, _timeElapsed/(ACCELERATIONTIME * Globals.speedPlayer));
					
					_timeACCELERATION += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
					// At most one rotation step is taken per Update, and the remainder carries
					// over. Returning early also skips base.Update for that frame.
					if(_timeACCELERATION < MM25DGame.GameTick * 1000)
						return;
					_timeACCELERATION -= MM25DGame.GameTick * 1000;
					
					if(rotateClockwise)
					{
						rotationx+=speed;
					}
					else
					{
						rotationx+=-speed;
					}
					
					// The state changes once the unclamped lerp passes LASERSPEED, and the speed
					// is then capped at that value.
					if(speed > LASERSPEED)
					{
						speed = LASERSPEED;
						_state = BOState.ROTATING;
						_timeElapsed = 0;
						_timeACCELERATION = 0;
					}
					
					laser1.SetRotation(new Vector3 (rotationx, 0, 0));
					laser2.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (90, 0, 0));
					laser3.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (180, 0, 0));
					laser4.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (270, 0, 0));
					_mobody.SetRotation(new Vector3(0, 90, rotationx));
					break;
				case BOState.ROTATING:
					_timeElapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
					
					_timeACCELERATION += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
					if(_timeACCELERATION < MM25DGame.GameTick * 1000)
						return;
					_timeACCELERATION -= MM25DGame.GameTick * 1000;

					if(rotateClockwise)
					{
						rotationx+=speed;
					}
					else
					{
						rotationx+=-speed;
					}
					laser1.SetRotation(new Vector3 (rotationx, 0, 0));
					laser2.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (90, 0, 0));
					laser3.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (180, 0, 0));
					laser4.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (270, 0, 0));
					_mobody.SetRotation(new Vector3(0, 90, rotationx));
					
					// The spin stops 40 short of a full turn; ENDROTATING covers the last 40 at
					// reduced speed.
					if(rotateClockwise && rotationx >= 320)
					{
						rotationx = 320;
						laser1.SetRotation(new Vector3 (rotationx, 0, 0));
						laser2.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (90, 0, 0));
						laser3.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (180, 0, 0));
						laser4.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (270, 0, 0));
						_mobody.SetRotation(new Vector3(0, 90, rotationx));
						_state = BOState.ENDROTATING;
						_timeElapsed = 0;
					}
					
					
					if(!rotateClockwise && rotationx <= -320)
					{
						rotationx = -320;
						laser1.SetRotation(new Vector3 (rotationx, 0, 0));
						laser2.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (90, 0, 0));
						laser3.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (180, 0, 0));
						laser4.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (270, 0, 0));
						_mobody.SetRotation(new Vector3(0, 90, rotationx));
						_state = BOState.ENDROTATING;
						_timeElapsed = 0;
						_timeACCELERATION = 0;
					}
					break;
				case BOState.ENDROTATING:
					_timeElapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
					// Slows from LASERSPEED toward a quarter of it over the same ramp time, and
					// the check below holds it at that floor once the ramp is done.
					speed = MathHelper.Lerp(LASERSPEED, LASERSPEED/4, _timeElapsed/(ACCELERATIONTIME * Globals.speedPlayer));
					if(speed <= LASERSPEED/4)
					{
						speed = LASERSPEED/4;
					}
					
					_timeACCELERATION += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
					if(_timeACCELERATION < MM25DGame.GameTick * 1000)
						return;
					_timeACCELERATION -= MM25DGame.GameTick * 1000;
					
					if(rotateClockwise)
					{
						rotationx+=speed;
					}
					else
					{
						rotationx+=-speed;
					}
					laser1.SetRotation(new Vector3 (rotationx, 0, 0));
					laser2.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (90, 0, 0));
					laser3.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (180, 0, 0));
					laser4.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (270, 0, 0));
					_mobody.SetRotation(new Vector3(0, 90, rotationx));
					
					// At 360 the beams and body are back at their starting angles, so the reset to
					// 0 in IDLE does not make them jump.
					if(rotateClockwise && rotationx >= 360)
					{
						rotationx = 360;
						laser1.SetRotation(new Vector3 (rotationx, 0, 0));
						laser2.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (90, 0, 0));
						laser3.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (180, 0, 0));
						laser4.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (270, 0, 0));
						_mobody.SetRotation(new Vector3(0, 90, rotationx));
						_state = BOState.POSTROTATING;
						_timeElapsed = 0;
					}
					
					
					if(!rotateClockwise && rotationx <= -360)
					{
						rotationx = -360;
						laser1.SetRotation(new Vector3 (rotationx, 0, 0));
						laser2.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (90, 0, 0));
						laser3.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (180, 0, 0));
						laser4.SetRotation(new Vector3 (rotationx, 0, 0) + new Vector3 (270, 0, 0));
						_mobody.SetRotation(new Vector3(0, 90, rotationx));
						_state = BOState.POSTROTATING;
						_timeElapsed = 0;
					}
					break;
				case BOState.POSTROTATING:
					_timeElapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
					// The beams shrink from 50 to 0 over TIMEPOSTIDLELASER (500 ms) and stay at 0
					// until TIMEPOSTROTATION (1000 ms) ends the state.
					laserT = MathHelper.Lerp(50, 0, _timeElapsed / TIMEPOSTIDLELASER );
					if(laserT < 0)
						laserT = 0;
					
					// The length is set from the scale value with a factor of 8.5, while growing
					// used 10.
					laser1.Body.Length = laserT*8.5f;
					laser2.Body.Length = laserT*8.5f;
					laser3.Body.Length = laserT*8.5f;
					laser4.Body.Length = laserT*8.5f;
					
					laser1.Scale = new Vector3(0.5f, 1, laserT);
					laser2.Scale = new Vector3(0.5f, 1, laserT);
					laser3.Scale = new Vector3(0.5f, 1, laserT);
					laser4.Scale = new Vector3(0.5f, 1, laserT);
					
					if (_timeElapsed >= TIMEPOSTROTATION)
					{
						_state = BOState.IDLE;
						_timeElapsed = 0;
					}
					break;
			} // End of switch
			
			
			base.Update(gameTime);
		}
		
		/// <summary>
		/// Kills the Robot
		/// removes things
		/// triggers related activated objects
		/// </summary>
		public override void Kill()
		{
			// Play a sound
			AudioPlayer.PlaySfx("explosion_a");
			// The explosion is placed at the hit box, which was built at endPos.
			ExplosionEffect explosion = new ExplosionEffect(_body.Position, ExplosionEffect.ExplosionType.ExplosionA, Orientation.DEPTH, 0f );
			Remove();
			
			// For each trigger name, the first component whose UniqueName matches it, ignoring
			// case, is activated; break stops the search for that name only.
			foreach( string thing in _parameters.triggersOnDefeat )
			{
				foreach(GameComponent gc in MM25DGame.Instance.Components )
					if( gc is IActivatable )
					{
						IActivatable iat = (IActivatable)gc;
						if( iat.UniqueName.ToLower() == thing.ToLower() )
						{
							iat.DoActivate(this);
							break;
						}
					}
			
			}
		}
		
		/// <summary>
		/// Shortcut method to kill and remove this entity
		/// </summary>
		public override void Remove()
		{
			
			_mobody.Remove();
			laser1.Remove();
			laser2.Remove();
			laser3.Remove();
			laser4.Remove();
			
			// The hit box is removed only if it was ever added, which does not happen when the
			// boss dies before it finishes sliding in.
			if (MM25DGame.Instance.PhysicsSystem.Entities.Contains( _body ))
				MM25DGame.Instance.PhysicsSystem.Remove( _body );
			base.Remove();
		}
	}
}
