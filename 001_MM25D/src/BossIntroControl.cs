/*
 * Runs a boss room intro, acting both as an activatable trigger and as the input source for the
 * players. DoActivate takes control of the human players, and Control walks them into the room.
 * DoDeactivate then spawns the boss as an extra Player, built by reflection from the trigger's
 * name, and starts the boss music. Meanwhile Update waits for the boss to land or materialize and
 * fills its energy bar. Once the control is deactivated and the bar reports full,
 * DoDeactivateFromThread gives the humans their own input back, hands the boss a reflected AI
 * control and removes this component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MM25D
{
    /// <summary>
    /// On construction it adds itself to the game's components and to the stage's activatables
    /// under the parameter name.
    /// </summary>
    public class BossIntroControl : GameComponent, IControl, IActivatable
    {

        protected string _uniqueName;
        protected Vector3 _bossStartPos;
        protected bool deactivated;
        protected bool ZAxis;
        protected MM25DContentLibBase.AIControlBossRoom _params;
        protected bool activated = false;
        private bool doOnce = false;
        public BossIntroControl(MM25DContentLibBase.AIControlBossRoom param)
            : base(MM25DGame.Instance)
        {
            _params = param;
            _uniqueName = param.Name;
            _bossStartPos = param.BossStartPosition;
            ZAxis = param.ZAxisBounded;
            MM25DGame.Instance.Components.Add(this);
            StageScreen.Instance.stage.SetActivatable(this, _uniqueName);
        }

        public string UniqueName
        {
            get { return _uniqueName; }
        }

        public void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
        }

        public virtual void DoActivate(object sender)
        {
            PlayerInput pi = new PlayerInput();
            PlayerInput pi2 = new PlayerInput();

            // Achievement 12 is shown only when the stage took no damage and is not a Wily stage.
            if(!StageScreen.Instance.stage.Damaged && !StageScreen.Instance.GetStageName().Contains("Wily"))
            {
                AchievementNotification.ShowNotification(12);
            }
            // On Wily3 stages the players keep their own control through the intro.
            if(!StageScreen.Instance.GetStageName().Contains("Wily3")){
                MM25DGame.Instance.Players[0].Control = this;
                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                {
                    MM25DGame.Instance.Players[1].Control = this;
                }
            }
           
            deactivated = false;
            activated = true;
        }

        public virtual void DoDeactivateFromThread()
        {
            MM25DGame.Instance.Players[0].Control = null;
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
            {
                MM25DGame.Instance.Players[1].Control = null;
            }

            // The AI class is found by name; e.g. a boss named "ShadowMan" gives
            // MM25D.ShadowManAIControl, so each boss name needs such a class.
            Type t = Type.GetType("MM25D." + UniqueName + "AIControl");
           if (!StageScreen.RobotDefeated(StageScreen.Instance.GetStageName())) {
               AIControl aic = (AIControl)Activator.CreateInstance(t);
               // The boss is the last entry in Players, where DoDeactivate appended it.
               aic.Boss = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot;
               MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Control = aic;

               // ProtoMan-type bosses other than SplashWoman and BlueDevilMP start the fight in
               // Idle.
               if (!(aic.Boss is SplashWoman) && !(aic.Boss is BlueDevilMP) && (aic.Boss is ProtoMan))
               {
                   (aic.Boss as ProtoMan).State = EnemyStates.Idle;
               }
           }
            Remove();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
          
            
            // The hand-off waits until the control has been deactivated and the boss energy
            // display reports full health.
            if (deactivated && MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count-1]._overlayEnergyDisplay != null && MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1]._overlayEnergyDisplay.FullHealth())
            {
                DoDeactivateFromThread();
                return;
            }
            // A player beyond the humans means the boss was added: three players in multiplayer
            // (two humans plus the boss), two in the other listed modes, so the boss sits at index
            // 2 or 1 accordingly.
            if ((MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && MM25DGame.Instance.Players.Count > 2)
                || (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER && MM25DGame.Instance.Players.Count > 1) || (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.CHALLENGE && MM25DGame.Instance.Players.Count > 1)
                 || (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SPARKMAN && MM25DGame.Instance.Players.Count > 1))
            {
                Player pps;
                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                {

                    pps = MM25DGame.Instance.Players[2];
                }
                else
                {
                    pps = MM25DGame.Instance.Players[1];
                }
                if (pps.Robot is ProtoMan)
                {
                    // The energy bar is set up once, gated by doOnce: for a ProtoMan-type boss
                    // when it is fully on the ground at its sprite's last frame, or for
                    // SplashWoman at frame 7 of its Materialize animation.
                    if((((pps.Robot as ProtoMan).NewBody.isFullyTouchingGround() && (pps.Robot.Sprite.currentFrame == pps.Robot.Sprite.lastFrame))
                        || (pps.Robot is SplashWoman && (((pps.Robot as SplashWoman).Sprite as SpriteObject).GetAnimSequence().Equals("Materialize")) 
                        && ((pps.Robot as SplashWoman).Sprite as SpriteObject).currentFrame == 7))
                        && !doOnce)
                    {
                        doOnce = true;
                        pps.SetupIngameMenus();
                        pps._overlayEnergyDisplay.ChangeBossEnergyBarFrame(pps.RobotName);
                        // ProtoMan-type bosses get 28 energy; NeoMetall gets 1 below.
                        pps._overlayEnergyDisplay.SetEnergyHealth(28);
                    }
                }
                else if (pps.Robot is NeoMetall && (pps.Robot as NeoMetall).isOnGround() && !doOnce)
                {
                    Robot robota = pps.Robot;
                    doOnce = true;
                    pps.SetupIngameMenus();
                    pps._overlayEnergyDisplay.ChangeBossEnergyBarFrame(pps.RobotName);
                    pps._overlayEnergyDisplay.SetEnergyHealth(1);
                }
                else
                {

                    if (!doOnce)
                    {
                        // Other robot types reach DoDeactivate here, which returns at once when
                        // already deactivated.
                        DoDeactivate(null);
                    }
                }
            }
            
        }
        

        public virtual void DoDeactivate(object sender)
    {
        // Repeated calls are ignored, so the boss is spawned only once.
        if (deactivated)
        {
            return;
        }
            deactivated = true;
            
            // If the stage's robot was already defeated, no boss is spawned: the AI is created
            // only to set its time after destruction to 0, and the music stops.
            if (StageScreen.RobotDefeated(StageScreen.Instance.GetStageName()))
            {
                AIControl aic = (AIControl)Activator.CreateInstance(Type.GetType("MM25D." + UniqueName + "AIControl"));
                aic.SetTimeAfterDestroyed(0);
                AudioPlayer.Stop();
                return;
            }
            Player bRobot = new Player();
            bRobot.PlayerIndex = 0;
            bRobot.RobotName = UniqueName;

            MM25DGame.Instance.Players.Add(bRobot);
            // The boss also takes input from this control; because deactivated is already set,
            // Control gives it no walking input.
            MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Control = this;
            MM25DGame.Instance.Components.Add(bRobot);

            MM25DContentLibBase.SpawnableParameters_Player sc = new MM25DContentLibBase.SpawnableParameters_Player();
            sc.ClassName = _uniqueName;
            sc.Position = _bossStartPos;
            sc.UniqueName = _uniqueName.ToLower();

            // The robot class comes from the same name, e.g. MM25D.ShadowMan, and is initialised
            // at the configured start position.
            Robot r = (Robot)Activator.CreateInstance(Type.GetType("MM25D." + bRobot.RobotName));
            r.UniqueName = bRobot.RobotName;
            r.Init(sc);
            bRobot.Robot = r;
            // Without Z-axis bounds the boss moves on the depth axis, with inverted movement and a
            // mirrored sprite.
            if (!ZAxis) { bRobot.Robot.SetAxis(Orientation.DEPTH);  bRobot.Robot.setInvertMovement(true); bRobot.Robot.Sprite.MirrorHz = true; }
            bRobot.Robot.Sprite.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;

            bRobot.PlayerIndex = 2;
            // Wily and Devil bosses keep the current music. Play comes before addSongToQueue
            // because Play empties the queue, so the intro plays once and the looped track
            // follows.
            if (!UniqueName.Contains("Wily") && !UniqueName.Contains("Devil"))
            {
                        AudioPlayer.Stop();
                        
                      
                if (Configuration.Data.Audio.Remix)
                {
                    AudioPlayer.Play("BossRemix", false);
                    AudioPlayer.addSongToQueue("BossRemix_loop", true);
                }
                else
                {
                    AudioPlayer.Play("Boss", false);
                    AudioPlayer.addSongToQueue("Boss_loop", true);
                }
                        
                
            }
      }

	protected override void OnEnabledChanged(object sender, EventArgs args)
	{
		base.OnEnabledChanged(sender, args);
	}
        /// <summary>
        /// Serves both the human players during the intro and the spawned boss.
        /// </summary>
        public PlayerInput Control(GameTime gt, Player p)
        {
        
              PlayerInput pi = new PlayerInput();

            MegaMan mm = null;
            if (MM25DGame.Instance.Players[0].Control == this)
            {


                Robot r = MM25DGame.Instance.Players[0].Robot;

            }
            mm = p.Robot as MegaMan;

            // Holds Shoot pressed while the MegaBuster reports charge time above zero, so this
            // control does not release it.
            if (mm != null)
            { 
                MegaBuster mb = mm.Weapon as MegaBuster;
                if (mb != null && mb.ChargedTime > 0)
                {
                    pi.Shoot = ButtonStatePlus.Pressed;
                }
            }


            // Before deactivation the players walk into the room, pressing Left for a right-side
            // entrance and Right otherwise; afterwards the input is empty.
            if (!deactivated)
            {
                if (_params.RightEntrance) { pi.Left = ButtonStatePlus.Pressed; }
                else { pi.Right = ButtonStatePlus.Pressed;}
              
            }

          

            return pi;
        }
    }
}
