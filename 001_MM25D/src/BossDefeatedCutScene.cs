/*
 * Runs the cutscene that plays after a boss is beaten. It equips the weapon taken from that boss,
 * shows its name, and drives player one through a timed demo against dummy enemies that a lever
 * spawns. BossDefeatedCutScene is both a game component, whose Update advances a frame counter and
 * a state machine, and the player's control source, whose Control method turns the current state
 * and frame into button presses. WAIT is the hub: the other states set the frame counter just past
 * or just before a multiple of waittime, and WAIT picks the next state when the counter reaches
 * the next multiple. GroundDummy and FlyDummy are the spawned targets, and each moves toward a
 * distance set by its Walk call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Design;
using BEPUphysics;
using MM25DContentLibBase;


namespace MM25D
{
	public class BossDefeatedCutScene : AIControl
	{
		/// <summary>
		/// Indexed by bots: each lever pull stores its spawned robot at dummy[bots], and later
		/// states walk or address these entries by index, such as 2, 3 and 4 in the PharaohMan
		/// sequence. Being static, the array keeps its robots across cutscene instances.
		/// </summary>
		public static Robot[] dummy = new Robot[5];
		private CutSceneText text;
		
		private State _state;
        private float _elapsed;
		/// <summary>
		/// Tick counter, advanced by Update about once per 16 ms of game time and compared against
		/// multiples of waittime in WAIT.
		/// </summary>
		private int frame;
		/// <summary>
		/// Number of finished walk steps; it picks the dummy slot for the next spawn and changes
		/// the schedule per boss.
		/// </summary>
		private int bots;
		/// <summary>
		/// Spacing of the WAIT milestones: with 90, WAIT acts at 180, 270, 360 and so on up to 900.
		/// </summary>
		private int waittime = 90;
		private string Boss;
		private Robot automan;
		/// <summary>
		/// When false, the next SpawnBot makes a FlyDummy instead of a GroundDummy; PULLLEVER sets
		/// it back to true after each spawn.
		/// </summary>
		private bool grounded = true;
		
		public BossDefeatedCutScene(String BeatenBoss)
		{
			Boss = BeatenBoss;
			MM25DContentLibBase.SpawnableParameters_Player sp_playr = new MM25DContentLibBase.SpawnableParameters_Player();
			sp_playr.ClassName = "Auto";
			sp_playr.UniqueName = "auto";
			sp_playr.Position = new Vector3(-55, -12.5f, 0);
			
			// Auto is set up for the cutscene only; PULLLEVER and WAIT later switch it between its
			// Lever and Idle states.
			automan = new Auto();
			
			(automan as Auto).InitCutscene(sp_playr);
			Robot playr = MM25DGame.Instance.Players[0].Robot;
			// Ammo consumption is zeroed on the weapon equipped at this moment, before the switch
			// to Weapons[0] below.
			playr.Weapon.AmmoConsumption = 0;
			playr.Weapon = playr.Weapons[0];
			playr.Weapon.Parent = playr;
			foreach(Player p in MM25DGame.Instance.Players)
			{
				p._overlayEnergyDisplay.ToDraw = false;
				(p.Robot as ProtoMan).Parameters.mirrored = true;
				// Every player gets a plain AIControl here; Update puts this cutscene back in
				// control of player one on each tick.
				p.Control = new AIControl();
				if(p.Robot is BadBoxArtMegaMan)
				{
					(p.Robot as BadBoxArtMegaMan).SnakeReverse[0] = true;
				}
			}
			text = new CutSceneText();
			text.TextPosition = new Vector2(0, MM25DGame.Instance.Viewport.Height * -0.036f);
			text.ShowBlackBox = false;
			text.Center = true;
			// Each listed boss equips the matching weapon found by TargetWeapon and queues its
			// caption. An unlisted name leaves Weapons[0] equipped and adds no text.
			switch(BeatenBoss)
			{
				case "ShadowMan":
				{
					playr.Weapon = playr.Weapons[TargetWeapon(playr, 0)];
					text.Texts.Add(new Text("You got Shadow Blade!", 30000));
				}break;
				case "SnakeMan":
				{
					playr.Weapon = playr.Weapons[TargetWeapon(playr, 1)];
					text.Texts.Add(new Text("You got Search Snake!", 30000));
				}break;
				case "TimeMan":
				{
					playr.Weapon = playr.Weapons[TargetWeapon(playr, 2)];
					text.Texts.Add(new Text("You got Time Slow!", 30000));
				}break;
				case "PharaohMan":
				{
					playr.Weapon = playr.Weapons[TargetWeapon(playr, 3)];
					text.Texts.Add(new Text("You got Pharaoh Shot!", 30000));
				}break;
				case "StarMan":
				{
					playr.Weapon = playr.Weapons[TargetWeapon(playr, 4)];
					text.Texts.Add(new Text("You got Star Crash!", 30000));
				}break;
				case "QuickMan":
				{
					playr.Weapon = playr.Weapons[TargetWeapon(playr, 5)];
					text.Texts.Add(new Text("You got Quick Boomerang!", 30000));
				}break;
				case "TornadoMan":
				{
					playr.Weapon = playr.Weapons[TargetWeapon(playr, 6)];
					text.Texts.Add(new Text("You got Tornado Blow!", 30000));
				}break;
				case "SplashWoman":
				{
					playr.Weapon = playr.Weapons[TargetWeapon(playr, 7)];
					text.Texts.Add(new Text("You got Laser Trident!", 30000));
				}break;
			}
			// The lever mesh starts at frame 0 and the bar mesh is hidden until the player has
			// beamed in.
			LeverState(0);
			YouGetBar(0);
		}
		public override void Update(GameTime gameTime)
        {
			base.Update(gameTime);
			Player p = MM25DGame.Instance.Players[0];
			ProtoMan playr = p.Robot as ProtoMan;
			p.Control = this;
			// Milliseconds is the whole-millisecond part of the tick, and any excess over 16 is
			// dropped on reset, so frame advances at most once per Update.
			_elapsed += gameTime.ElapsedGameTime.Milliseconds;
            if (_elapsed >= 16)
            {
                frame++;
                _elapsed = 0;
            }
			// Skipping works only after the caption has been added, which happens on leaving
			// BEAMEDIN.
			if (InputHappened() && MM25DGame.Instance.Components.Contains(text))
            {
                _state = State.EXIT;
            }
			switch (_state)
            {
                // _state starts as BEAMEDIN, the first enum value. Once the player stands idle,
                // WAIT counts from 0 and first acts at waittime*2 by pulling the lever.
                case State.BEAMEDIN:
                    {
                        if (playr.State == EnemyStates.Idle)
                        {
							_state = State.WAIT;
							frame = 0;
							YouGetBar(1);
							MM25DGame.Instance.Components.Add(text);
						}
                    } break;
				case State.PULLLEVER:
					{
						// The spawn happens partway into the lever animation. Under SplashWoman
						// the second bot (bots == 1) is a ShieldDummy.
						if(frame == 10)
						{
							if(Boss == "SplashWoman" && bots == 1)
							{
								dummy[bots] = SpawnBot("ShieldAttacker", grounded);
							}
							else
							{
								dummy[bots] = SpawnBot("dummy" + bots, grounded);
							}
							grounded = true;
						}
						if(frame > 20)
						{
							(automan as Auto).SetState("Idle");
							LeverState(0);
							_state = State.WAIT;
							// Frame is set just past a WAIT milestone, so the next milestone picks
							// the following state. The default 181 leads to WALK at 270, TimeMan's
							// 271 leads to SHOOT at 360, and PharaohMan past its fourth bot gets
							// 541, which leads to CHARGESHOTUP at 630.
							if(Boss == "TimeMan")
								frame = waittime * 3 + 1;
							else if(Boss == "PharaohMan" && bots > 3)
								frame = waittime * 6 + 1;
							else
								frame = waittime * 2 + 1;
						}
					}break;
				case State.WALK:
					{
						// Walk runs while frame is 0 or 1, which can span several Update calls;
						// each call sets the target again from the current position. The first
						// slot's distance depends on boss and robot type, and the other slots use
						// 2 under ShadowMan or 1 otherwise.
						if(frame < 2)
						{
							int i = 0;
							foreach(Robot d in dummy)
							{
								if(i == 0)
								{
									if((Boss == "PharaohMan" || Boss == "ShadowMan") && bots < 1)
										(d as FlyDummy).Walk();
									else if(Boss == "TimeMan")
									{
										if(playr is BadBoxArtMegaMan)
											(d as GroundDummy).Walk(2f);
										else
											(d as GroundDummy).Walk(3f);
									}
									else if(Boss == "QuickMan" && !(playr is BadBoxArtMegaMan))
										(d as GroundDummy).Walk(1.8f);
									else if((Boss == "SplashWoman" || Boss == "TornadoMan") && playr is BadBoxArtMegaMan)
										(d as GroundDummy).Walk(4f);
									else if(d is GroundDummy)
										(d as GroundDummy).Walk(1f);
								}
								else
								{
									if(d is GroundDummy && Boss == "ShadowMan")
										(d as GroundDummy).Walk(2f);
									else if(d is GroundDummy)
										(d as GroundDummy).Walk(1f);
								}
								i++;
							}
						}
						if(frame > 15)
						{
							// With the default branch and bots 0, frame 91 reaches 180 and pulls
							// the lever again for a second bot, while the waittime*3+1 branches
							// reach SHOOT at 360. The waittime*2-1 cases reach the lever milestone
							// on the next tick.
							if(Boss == "TimeMan")
								frame = waittime * 4 + 1;
							else if(Boss == "StarMan" && bots < 2)
								frame = waittime * 2 - 1;
							else if(bots > 1 && Boss == "PharaohMan")
							{
								if(bots == 2)
									frame = waittime * 2 - 1;
								else
									frame = waittime * 5 + 1;
							}
							else
							{
								if(bots == 0 && playr is BadBoxArtMegaMan && (Boss == "SplashWoman" || Boss == "ShadowMan"))
									frame = waittime * 3 + 1;
								else if(bots < 1 && Boss != "SnakeMan" && Boss != "QuickMan" && Boss != "TornadoMan")
									frame = waittime + 1;
								else
									frame = waittime * 3 + 1;
							}
							// bots stays 0 under TimeMan, so the first-slot rules keep applying.
							if(Boss != "TimeMan")
								bots++;
							_state = State.WAIT;
						}
					}break;
                case State.WAIT:
                    // Only exact milestone values act, and frames between them just count up.
                    // waittime*1 has no branch, so a frame set to waittime-1 or waittime+1 runs on
                    // to the lever milestone at waittime*2.
                    if(frame == waittime * 2)
					{
						(automan as Auto).SetState("Lever");
						LeverState(1);
						// Under PharaohMan and ShadowMan the first spawned bot flies.
						if(Boss == "PharaohMan" || Boss == "ShadowMan")
							if (bots == 0) 
								grounded = false;
						_state = State.PULLLEVER;
						frame = 0;
					}
					else if(frame == waittime * 3)
					{
						_state = State.WALK;
						frame = 0;
					}
					else if(frame == waittime * 4)
					{
						if(playr is BadBoxArtMegaMan)
							(playr as BadBoxArtMegaMan).SnakeReverse[1] = true;
						_state = State.SHOOT;
						frame = 0;
					}
					else if(frame == waittime * 5)
					{
						_state = State.SHOOTUP;
						frame = 0;
					}
					else if(frame == waittime * 6)
					{
						_state = State.CHARGESHOT;
						frame = 0;
					}
					else if(frame == waittime * 7)
					{
						_state = State.CHARGESHOTUP;
						frame = 0;
					}
					else if(frame == waittime * 8)
					{
						_state = State.JUMP;
						frame = 0;
					}
					else if(frame == waittime * 9)
					{
						_state = State.JUMPSHOOT;
						frame = 0;
					}
					else if(frame == waittime * 10)
					{
						// EXIT leaves frame unchanged, and its case runs on the next Update.
						_state = State.EXIT;
					}break;
				case State.SHOOT:
					// The player fires on frame 1 only; frame 2 already returns to WAIT.
					if(frame == 1)
					{
						playr.shoot(true);
						foreach(Robot d in dummy)
						{
							// Ground dummies step forward again, except under TimeMan and
							// TornadoMan; under StarMan they also fire a projectile.
							if(d is GroundDummy && Boss != "TimeMan" && Boss != "TornadoMan")
							{
								(d as GroundDummy).Walk(1.5f);
								if(Boss == "StarMan")
									(d as GroundDummy).Shoot();
							}
						}
					}
					if(frame > 1)
					{
						_state = State.WAIT;
						
						if(playr is BadBoxArtMegaMan)
							(playr as BadBoxArtMegaMan).SnakeReverse[1] = false;
						// && binds tighter than ||, so the QuickMan test holds for any robot while
						// SplashWoman needs BadBoxArtMegaMan. The default 361 leads to SHOOTUP at
						// 450, 631 to JUMP at 720, 811 to EXIT at 900, and 181 to WALK at 270.
						if(Boss == "TornadoMan" && !(playr is BadBoxArtMegaMan))
							frame = waittime * 7 + 1;
						else if(Boss == "TimeMan")
							frame = waittime * 2 + 1;
						else if(Boss == "QuickMan" || Boss == "SplashWoman" && playr is BadBoxArtMegaMan)
							frame = waittime * 9 + 1;
						else if((Boss == "StarMan" || Boss == "TornadoMan") && playr is BadBoxArtMegaMan)
							frame = waittime * 9 + 1;
						else
							frame = waittime * 4 + 1;
						
					}break;
				case State.SHOOTUP:
					if(frame == 1)
					{
						// Under StarMan, players other than BadBoxArtMegaMan do not fire here;
						// Control gives them Shoot as JustPressed instead.
						if(Boss != "StarMan" || playr is BadBoxArtMegaMan)
							playr.shoot(true);
						if(Boss == "StarMan" || (playr is BadBoxArtMegaMan && (Boss == "SnakeMan" || Boss == "TimeMan")))
						{
							foreach(Robot d in dummy)
							{
								if(d is GroundDummy)
									(d as GroundDummy).Walk(2f);
							}
						}
					}
					if(frame > 1)
					{
						_state = State.WAIT;
						// PharaohMan's 91 leads back to the lever at 180 for more bots, and every
						// other boss reaches EXIT at 900.
						if(Boss == "PharaohMan")
							frame = waittime + 1;
						else
							frame = waittime * 9 + 1;
					}break;
				// Control holds Shoot for this whole state, and shoot(true) is called at frame
				// 100.
				case State.CHARGESHOT:
					// Under PharaohMan, slots 2 and 3 are walked as GroundDummy robots, and
					// grounded false makes the next spawn fly.
					if(frame == 60 && Boss == "PharaohMan")
					{
						(dummy[2] as GroundDummy).Walk(2f);
						(dummy[3] as GroundDummy).Walk(2f);
						grounded = false;
					}
					if(frame == 100)
					{
						playr.shoot(true);
					}
					if(frame > 100)
					{
						// BadBoxArtMegaMan goes to EXIT at 900. Other robots get 89, which passes
						// waittime with no branch and pulls the lever at 180.
						if(playr is BadBoxArtMegaMan)
							frame = waittime * 9 + 1;
						else
							frame = waittime - 1;
						_state = State.WAIT;
					}break;
				case State.CHARGESHOTUP:
					// Under PharaohMan, slot 4 is treated as a FlyDummy, and its Walk raises its
					// target height by 35.
					if(frame == 60 && Boss == "PharaohMan")
					{
						(dummy[4] as FlyDummy).Walk();
					}
					if(frame == 100)
					{
						playr.shoot(true);
					}
					if(frame > 100)
					{
						_state = State.WAIT;
						frame = waittime * 9 + 1;
					}break;
				case State.JUMP:
					if(frame == 1)
					{
						// The weapon is reset on entry, and Control presses Jump through frame 25.
						playr.Weapon.Reset();
					}
					if(frame > 100)
					{
						_state = State.WAIT;
						// 721 leads to JUMPSHOOT at 810.
						frame = waittime * 8 + 1;
					}break;
				case State.JUMPSHOOT:
					if(frame == 1)
					{
						playr.shoot(true);
					}
					// Control presses Jump from frame 11 to 35, after the shot at frame 1; 811
					// then leads to EXIT at 900.
					if(frame > 100)
					{
						_state = State.WAIT;
						frame = waittime * 9 + 1;
					}break;
				case State.EXIT:
					{
						// Each player's robot starts teleporting out, the bar is hidden, and both
						// the caption and this cutscene leave the component list, which stops
						// these Update calls.
						foreach (Player player in MM25DGame.Instance.Players)
						{
							(player.Robot as ProtoMan).State = EnemyStates.TeleportOutStart;
							if(playr is BadBoxArtMegaMan)
								(playr as BadBoxArtMegaMan).SnakeReverse[0] = false;
						}
						YouGetBar(0);
						MM25DGame.Instance.Components.Remove(text);
						MM25DGame.Instance.Components.Remove(this);
					}break;
			}
		}
		
		enum State
        {
            BEAMEDIN,
			WAIT,
			PULLLEVER,
			WALK,
			SHOOT,
			SHOOTUP,
			CHARGESHOT,
			CHARGESHOTUP,
			JUMP,
			JUMPSHOOT,
            EXIT,
        }
		/// <summary>
		/// Builds fresh input on each call, so a button counts as pressed only in the states and
		/// frame windows below; every other state returns empty input.
		/// </summary>
		public override PlayerInput Control(GameTime gt, Player pl)
        {
            PlayerInput PI = new PlayerInput();
			switch (_state)
            {
                case State.BEAMEDIN:
                    {

                    } break;
				case State.WAIT:
                {
                    // With waittime 90, this holds Right from frame 390 to 450, between SHOOT and
                    // SHOOTUP, for ShadowMan with BadBoxArtMegaMan.
                    if(frame >= waittime * 4 + waittime / 3 && frame <= waittime * 5 && Boss == "ShadowMan" && pl.Robot is BadBoxArtMegaMan)
						PI.Right = ButtonStatePlus.Pressed;
				} break;
				case State.SHOOTUP:
                {
					if(frame <= 1)
					{
						// Up and Right are held together on the SHOOTUP shot frame for ShadowMan
						// and PharaohMan.
						if(Boss == "ShadowMan" || Boss == "PharaohMan")
						{
							PI.Up = ButtonStatePlus.Pressed;
							PI.Right = ButtonStatePlus.Pressed;
						}
						if(Boss == "TimeMan" && pl.Robot is Bass)
						{
							PI.Shoot = ButtonStatePlus.Pressed;
						}
						if(Boss == "StarMan")
							PI.Shoot = ButtonStatePlus.JustPressed;
					}
				} break;
				case State.CHARGESHOT:
				{
					PI.Shoot = ButtonStatePlus.Pressed;
				} break;
				case State.CHARGESHOTUP:
				{
					// Up and Right join the held Shoot from frame 100, the frame Update calls
					// shoot(true).
					if(frame >= 100)
					{
						PI.Up = ButtonStatePlus.Pressed;
						PI.Right = ButtonStatePlus.Pressed;
					}
					PI.Shoot = ButtonStatePlus.Pressed;
				} break;
				case State.JUMP:
				{
					if(frame <= 25)
					{
						PI.Jump = ButtonStatePlus.JustPressed;
					}
				} break;
				case State.JUMPSHOOT:
				{
					if(frame > 10 && frame <= 35)
					{
						PI.Jump = ButtonStatePlus.JustPressed;
					}
				} break;
            }
			return  PI;
		}
		private bool InputHappened()
        {
			if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Searches player one's weapon list, not the given robot's, for the first weapon whose
		/// type matches the target code; codes 4, 5 and 6 each accept two types. If nothing matches
		/// it returns 0, the first weapon.
		/// </summary>
		private int TargetWeapon(Robot robot, int target)
		{
			for(int i = 0; i < MM25DGame.Instance.Players[0].Robot.Weapons.Count; i++)
			{
				if(MM25DGame.Instance.Players[0].Robot.Weapons[i] is ShadowBladeBuster && target == 0)
				{
					return i;
				}
				if(MM25DGame.Instance.Players[0].Robot.Weapons[i] is SearchSnakeBuster && target == 1)
				{
					return i;
				}
				if(MM25DGame.Instance.Players[0].Robot.Weapons[i] is TimeSlow && target == 2)
				{
					return i;
				}
				if(MM25DGame.Instance.Players[0].Robot.Weapons[i] is PharaohShotBuster && target == 3)
				{
					return i;
				}
				if(MM25DGame.Instance.Players[0].Robot.Weapons[i] is StarCrashBuster && target == 4)
				{
					return i;
				}
				if(MM25DGame.Instance.Players[0].Robot.Weapons[i] is PowerStone && target == 4)
				{
					return i;
				}
				if(MM25DGame.Instance.Players[0].Robot.Weapons[i] is QuickBoomerangBuster && target == 5)
				{
					return i;
				}
				if(MM25DGame.Instance.Players[0].Robot.Weapons[i] is BelmontBoomerang && target == 5)
				{
					return i;
				}
				if(MM25DGame.Instance.Players[0].Robot.Weapons[i] is TornadoBlow && target == 6)
				{
					return i;
				}
				if(MM25DGame.Instance.Players[0].Robot.Weapons[i] is BBAMTornadoBuster && target == 6)
				{
					return i;
				}
				if(MM25DGame.Instance.Players[0].Robot.Weapons[i] is LaserTridentBuster && target == 7)
				{
					return i;
				}
			}
			return 0;
		}
		/// <summary>
		/// Finds the component with this unique name and stops each of its animations at the given
		/// frame. PULLLEVER passes 1 when Auto starts pulling and 0 when it is done.
		/// </summary>
		private void LeverState(int frame)
		{
			foreach(IGameComponent c in MM25DGame.Instance.Components)
            {
                MeshObject waterplane = c as MeshObject;
                if (waterplane != null && waterplane.UniqueName.Equals("specialblock_waterplane_0000002"))
				{
					foreach(MeshObjectAnimation mesh in waterplane.Animations)
					{
						mesh.Stop();
						mesh.CurrentFrame = frame;
					}
				}
			}
		}
		/// <summary>
		/// Shows the mesh with this unique name for any nonzero argument and hides it for 0. The
		/// constructor and EXIT hide it, and leaving BEAMEDIN shows it.
		/// </summary>
		private void YouGetBar(int frame)
		{
			foreach(IGameComponent c in MM25DGame.Instance.Components)
            {
                MeshObject waterplane = c as MeshObject;
				if (waterplane != null && waterplane.UniqueName.Equals("specialblock_waterplane_0000003"))
				{
					if(frame == 0)
						waterplane.ShouldBeVisible = false;
					else
						waterplane.ShouldBeVisible = true;
				}
			}
		}
		/// <summary>
		/// Plays the appear sound and builds one robot at x 70. The name ShieldAttacker gives a
		/// ShieldDummy at y -4; otherwise ground picks a GroundDummy at y -12 or a FlyDummy at y
		/// -4. GroundDummy and FlyDummy Init add themselves to the game components.
		/// </summary>
		private Robot SpawnBot(string name, bool ground = true)
		{
			AudioPlayer.PlaySfx("appearing_Disappearing_block");
			Robot dummy;
			SpawnableParameters_Enemies sp_dummy = new SpawnableParameters_Enemies();
			sp_dummy.UniqueName = name;
			if(name == "ShieldAttacker")
			{
				sp_dummy.ClassName = "ShieldAttacker";
				sp_dummy.Position = new Vector3(70f, -4f, 0);
				dummy = new ShieldDummy();
				(dummy as ShieldDummy).Init(sp_dummy);
			}
			else if(ground)
			{
				sp_dummy.ClassName = "NeoMetall";
				sp_dummy.Position = new Vector3(70f, -12f, 0);
				dummy = new GroundDummy();
				(dummy as GroundDummy).Init(sp_dummy);
			}
			else
			{
				sp_dummy.ClassName = "SpaceMetall";
				sp_dummy.Position = new Vector3(70f, -4f, 0);
				dummy = new FlyDummy();
				(dummy as FlyDummy).Init(sp_dummy);
			}
			return dummy;
		}
	}

	/// <summary>
	/// Target that rises, walks left to a set x and then idles. Gravity is applied by hand, and
	/// only while it walks without ground below.
	/// </summary>
	public class GroundDummy : Robot
	{
		private BEPUphysics.Entities.Prefabs.Box _body;
		private NeoMetallState state;
		private float distance;
		
		public GroundDummy()
		{
			_className = "NeoMetall";
            _life = 0.5f;
		}
		
		public override void Init(SpawnableParametersBase parameters)
		{
			_body = new BEPUphysics.Entities.Prefabs.Box(parameters.Position, 8f, 6f, 8f, 10f);
			// A zero inverse inertia tensor keeps the box from rotating under contacts.
			_body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();
            UniqueName = parameters.UniqueName;
			MM25DGame.Instance.PhysicsSystem.Add(_body);
			_sprite = new SpriteObject(_body);
			_sprite.CenterOffsetY = -51f;
			_sprite.TextureResizeFactor = 0.3f;
			_sprite.AnimationSet = Globals.AnimationSets[_className];
			_sprite.setAnimationSequence("Idle");
			// With built-in gravity off, an idle dummy stays where it spawned; Update adds
			// downward speed itself only while walking off the ground.
			_body.IsAffectedByGravity = false;
			EntityTag tag = new EntityTag();
			tag.Owner = this;
			_body.Tag = tag;
			_body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;

			MM25DGame.Instance.Components.Add(this);
		}
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			// Set by a tornado hit in TakeDamage; from then on the dummy gains 7.5*speedPlayer of
			// upward speed on every update, and no code here clears the flag.
			if(IsGoingUp)
			{
				_body.LinearVelocity += new Vector3(0, 7.5f, 0) * Globals.speedPlayer;
				Vector3 temp = _body.LinearVelocity;
				_body.LinearVelocity = new Vector3(0, Math.Max(_body.LinearVelocity.Y, -100), 0) * Globals.speedPlayer;
				if (_body.LinearVelocity.Y < -3000)
					temp.Y = -3000;
				_body.LinearVelocity = temp;
            }
			// Walk sets RISING. The Rise sequence starts while the sprite is on frame 0, and at
			// frame 1 the dummy switches to Walk and RUNNING.
			if(state == NeoMetallState.RISING && Sprite.currentFrame == 0)
			{
				_sprite.setAnimationSequence("Rise");
			}
			if(state == NeoMetallState.RISING && Sprite.currentFrame == 1)
			{
				_sprite.setAnimationSequence("Walk");
				state = NeoMetallState.RUNNING;
			}
			if(state == NeoMetallState.RUNNING && Sprite.GetAnimSequence().Equals("Walk"))
			{
				// Off the ground the body falls. On the ground it moves left at 40*speedPlayer
				// until x is at or below distance, then turns IDLE.
				if(!OnGround())
				{
					_body.LinearVelocity -= new Vector3(0, 7.5f, 0) * Globals.speedPlayer;
					Vector3 temp = _body.LinearVelocity;
					_body.LinearVelocity = new Vector3(0, Math.Max(_body.LinearVelocity.Y, -100), 0) * Globals.speedPlayer;
					if (_body.LinearVelocity.Y < -3000)
						temp.Y = -3000;
					_body.LinearVelocity = temp;
				}
				else if(_body.Position.X > distance)
				{
					_body.LinearVelocity = new Vector3(-40, 0, 0) * Globals.speedPlayer;
				}
				else
				{
					state = NeoMetallState.IDLE;
				}
			}
			// IDLE stops the body and switches back to the Idle sequence once.
			if(state == NeoMetallState.IDLE && Sprite.GetAnimSequence().Equals("Walk"))
			{
				_body.LinearVelocity = Vector3.Zero;
				_sprite.setAnimationSequence("Idle");
			}
            MakeDamage();
            if (_life <= 0)
            {
                Kill();
            }
		}
		public override void Kill()
        {
            base.Kill();
        }
		public void Walk(float multiply = 1f)
		{
			// The target lies 18 units left per unit of multiply: from x 70, Walk(1.5f) stops at x
			// 43 or below.
			distance = _body.Position.X - 18 * multiply;
			state = NeoMetallState.RISING;
		}
		/// <summary>
		/// Casts two rays straight down from the left and right edges, each HalfHeight+1 long so
		/// they reach just below the box. A hit on a StageBlock-group collidable or a static group
		/// on either side counts as ground. Without a space it returns false.
		/// </summary>
		public bool OnGround()
		{
			Space space = _body.Space as Space;
			if (space == null)
			{
				return false;
			}
			Ray ray = new Ray(_body.Position + new Vector3(_body.HalfWidth, 0f, 0f), Vector3.Down);
			Ray ray2 = new Ray(_body.Position - new Vector3(_body.HalfWidth, 0f, 0f), Vector3.Down);
			List<RayCastResult> list = new List<RayCastResult>();
			List<RayCastResult> list2 = new List<RayCastResult>();
			space.RayCast(ray, _body.HalfHeight + 1f, list);
			space.RayCast(ray2, _body.HalfHeight + 1f, list2);
			bool result = false;
			bool flag2 = false;
			foreach (RayCastResult current in list)
			{
				if (current.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
				{
					result = true;
				}
				if (current.HitObject is BEPUphysics.Collidables.StaticGroup)
				{
					result = true;
				}
			}
			foreach (RayCastResult current2 in list2)
			{
				if (current2.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
				{
					flag2 = true;
				}
				if (current2.HitObject is BEPUphysics.Collidables.StaticGroup)
				{
					flag2 = true;
				}
			}
			return result | flag2;
		}
		
		public override float TakeDamage(damageID did, float damage)
        {
			// Tornado hits deal no damage; instead they stop the dummy and set IsGoingUp so it
			// floats upward.
			if (did == damageID.TORNADOSHOT)
			{
				_sprite.Body.LinearVelocity = Vector3.Zero;
				IsGoingUp = true;
				damage = 0;
			}

			return base.TakeDamage(did, damage);
		}

		public void Shoot()
		{
			// The projectile travels opposite the camera's right direction.
			new NeoMetallProjectile(_sprite.Body.Position, 0, Sprite.RotateZ, this)
				.Shoot(_sprite.Body.Position, -MM25DGame.Instance.Camera.Right(this));
			AudioPlayer.PlaySfx("sniperarmor_shoot");
		}
	}
	
	/// <summary>
	/// Flying target that holds still until Walk raises its target height, then moves up and left
	/// at a fixed speed until it gets there.
	/// </summary>
	public class FlyDummy : Robot
	{
		private BEPUphysics.Entities.Prefabs.Box _body;
		private float distance;
		
		public FlyDummy()
		{
			_className = "SpaceMetall";
            _life = 1;
		}
		
		public override void Init(SpawnableParametersBase parameters)
		{
			_body = new BEPUphysics.Entities.Prefabs.Box(parameters.Position, 10f, 8f, 8f, 10f);
            UniqueName = parameters.UniqueName;
			MM25DGame.Instance.PhysicsSystem.Add(_body);
			_sprite = new SpriteObject(_body);
			_sprite.TextureResizeFactor = 0.3f;
			_sprite.AnimationSet = Globals.AnimationSets[_className];
			_sprite.setAnimationSequence("Fly");
			_body.IsAffectedByGravity = false;
			EntityTag tag = new EntityTag();
			tag.Owner = this;
			_body.Tag = tag;
			MM25DGame.Instance.Components.Add(this);
			_body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
			// The target height starts at the spawn height, so the dummy stays put until Walk is
			// called.
			distance = _body.Position.Y;
		}
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			// Velocity is set, not added, on each update: (-40, 40) while below the target and
			// zero once at or above it. From spawn y -4, Walk sets the target to 31.
			if(_body.Position.Y < distance)
			{
				_body.LinearVelocity = new Vector3(-40f, 40f, 0);
			}
			else
			{
				_body.LinearVelocity = Vector3.Zero;
			}
            MakeDamage();
            if (_life <= 0)
            {
                Kill();
            }
		}
		public override void Kill()
        {
            base.Kill();
        }
		public void Walk()
		{
			distance = _body.Position.Y + 35;
		}
	}
}
