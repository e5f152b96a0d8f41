/*
 * Runs a boss fight's scripted input and the sequence after the boss is beaten. Building it
 * registers it with the game, so it updates on its own. While the boss is alive, each Update steps
 * nine buttons of an internal input through a press-and-release cycle. Once the boss is dead,
 * OnDestroyUpdate counts down, plays stage-clear music and hands every player to EndAIControl.
 * When the music stops and player 0 has been idle long enough, it starts the teleport-out and
 * unregisters itself. Control returns an empty input unless a subclass overrides it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MM25D.Weapons;
using static MM25D.ConfigData;

namespace MM25D
{
    public class AIControl : GameComponent, IControl, IActivatable
    {
        #region IControl Members

        protected string _uniqueName;

        public string UniqueName
        {
            get
            {
                return _uniqueName;
            }
        }

        /// <summary>
        /// Set by DoDeactivate and cleared by DoActivate.
        /// </summary>
        protected bool deactivated;

        #endregion

        #region Member Variables

        protected float _elapsedShootTime = 0.0f;
        protected float _shootTime = 1000.0f; 
        /// <summary>
        /// Kept in step by changeWalkDir, which FaceClosestPlayer calls with exactly one of the two
        /// set.
        /// </summary>
        protected bool walkingL = true;
        protected bool walkingR = false;
        protected float _slideTime = 700;
        protected float _elapsedSlideTime = 0.0f;
        

        protected int _jumpsInARow = 0;
        /// <summary>
        /// Milliseconds from the boss's defeat until the stage-clear step. timeAfterDestroyedSofar
        /// counts down from it and is clamped at 0.
        /// </summary>
        protected float timeAfterDestroyed = 2000;
        protected float timeAfterDestroyedSofar;
        /// <summary>
        /// Makes sure the stage-clear block in OnDestroyUpdate runs once.
        /// </summary>
        protected bool playedMusic = false;
        /// <summary>
        /// Set when teleport-out starts, so the wait-for-music branch never starts it a second
        /// time.
        /// </summary>
        protected bool teleporting = false;
        /// <summary>
        /// Milliseconds player 0 must spend idle, after the music ends, before teleport-out. Only
        /// idle frames add to the counter, and other frames do not reset it.
        /// </summary>
        private float _extraTimeBeforeTeleportingOut = 1000;
        private float _extraTimeCounter = 0;
        protected BossEndAIControl control;

        /// <summary>
        /// A null Boss, or a Life of 0 or less, sends Update to the defeated path.
        /// </summary>
        public Robot Boss;

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets how much of the countdown is left. Passing timeAfterDestroyed makes the next
        /// OnDestroyUpdate stop the music again. Passing 0 or less skips the countdown, so no
        /// stage-clear music plays and the code goes straight to waiting for music to end.
        /// </summary>
        public void SetTimeAfterDestroyed(float f)
        {
          
            timeAfterDestroyedSofar = f;
        }

        #endregion

        /// <summary>
        /// Starts the countdown at its full length. Clears the stage's boss-damage flag, which
        /// EndAIControl later reads for an achievement.
        /// </summary>
        public AIControl() : base(MM25DGame.Instance)
        {
            timeAfterDestroyedSofar = timeAfterDestroyed;
            _uniqueName = "BossAI";
            MM25DGame.Instance.Components.Add(this);
            control = new BossEndAIControl();
            if(StageScreen.Instance != null)
                StageScreen.Instance.stage.TookDamageBoss = false;
        }
        /// <summary>
        /// Input whose buttons 0–8 Update cycles while the boss is alive.
        /// </summary>
        PlayerInput pi = new PlayerInput();

        public virtual void OnDestroyUpdate(GameTime gameTime)
        {
            // True only before the first decrement, so the music is stopped on the first destroyed
            // frame.
            if (timeAfterDestroyedSofar == timeAfterDestroyed)
            {
                AudioPlayer.Stop();
            }
            // Pauses the stage timer every frame, unless the stage name contains "wily" in any
            // letter case. A Ballade boss pauses it even on those stages.
            if(StageScreen.Instance != null && StageScreen.Instance.TimeC != null && !StageScreen.Instance.GetStageName().ToLower().Contains("wily"))
                StageScreen.Instance.TimeC.Pause(true);
            if (StageScreen.Instance != null && StageScreen.Instance.TimeC != null && Boss is Ballade)
                StageScreen.Instance.TimeC.Pause(true);

            if (timeAfterDestroyedSofar > 0)
            {
                // ElapsedGameTime.Milliseconds is the whole-millisecond part, so a 16.67 ms frame
                // takes away 16. At that rate, 2000 reaches 0 after 125 frames.
                timeAfterDestroyedSofar -= gameTime.ElapsedGameTime.Milliseconds;
                if (timeAfterDestroyedSofar <= 0 && !playedMusic)
                {
                    timeAfterDestroyedSofar = 0;
                    // The clear jingle plays only if this stage's robot is not already marked
                    // defeated. The config chooses between the remix and the normal track.
                    if (!StageScreen.RobotDefeated(StageScreen.Instance.GetStageName()))
                    {
                        if (Configuration.Data.Audio.Remix)
                        {
                            AudioPlayer.Play("StageClearRemix", false);
                        }
                        else
                        {
                            AudioPlayer.Play("StageClear", false);
                        }
                    }
                    playedMusic = true;
                    // Assumes each player's robot is a ProtoMan. An active TimeSlow weapon is
                    // switched off when control is handed over.
                    MM25DGame.Instance.Players[0].Control = new EndAIControl(MM25DGame.Instance);
                    if ((MM25DGame.Instance.Players[0].Robot as ProtoMan).Weapon is TimeSlow)
                        ((MM25DGame.Instance.Players[0].Robot as ProtoMan).Weapon as TimeSlow).DeActivate();
                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                    {
                        MM25DGame.Instance.Players[1].Control = new EndAIControl(MM25DGame.Instance);
                        if ((MM25DGame.Instance.Players[1].Robot as ProtoMan).Weapon is TimeSlow)
                        {
                          
                            ((MM25DGame.Instance.Players[1].Robot as ProtoMan).Weapon as TimeSlow).DeActivate();
                        }
                    }
                }
            }
            else if (!AudioPlayer.IsMusicPlaying() && !teleporting)
            {
                // Reached once the countdown is at 0, the music has stopped and teleport-out has
                // not begun. It reassigns EndAIControl on every such frame.
                MM25DGame.Instance.Players[0].Control = new EndAIControl(MM25DGame.Instance);
                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                {
                    MM25DGame.Instance.Players[1].Control = new EndAIControl(MM25DGame.Instance);
                }

                if (MM25DGame.Instance.Players[0].Robot != null && (MM25DGame.Instance.Players[0].Robot as ProtoMan).State == EnemyStates.Idle)
                {
                    _extraTimeCounter += gameTime.ElapsedGameTime.Milliseconds;
                    if (_extraTimeCounter >= _extraTimeBeforeTeleportingOut)
                    {
                        // Set before the states change, so later frames skip this branch even if
                        // Remove has not yet taken effect.
                        teleporting = true;
                        MM25DGame.Instance.Players[0].Control = new EndAIControl(MM25DGame.Instance);
                        if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                        {
                            MM25DGame.Instance.Players[1].Control = new EndAIControl(MM25DGame.Instance);
                        }
                        ((ProtoMan)MM25DGame.Instance.Players[0].Robot).State = EnemyStates.TeleportOutStart;
                        if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                        {
                            ((ProtoMan)MM25DGame.Instance.Players[1].Robot).State = EnemyStates.TeleportOutStart;
                        }
                        // Unregistering the component ends all further Update calls.
                        Remove();
                    }
                }
            }
        }

        #region IControl Members

        public void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
        }
        #endregion

        #region IControl Members

        /// <summary>
        /// Turns the last robot in Players toward the robot it reports as closest. The comparison
        /// uses X when CurrentIgnoredAxisISZ is true and Z otherwise. Example: own X 10 and target
        /// X 4 give a difference of 6 &gt; 0, so faceRight is false and the walk direction becomes
        /// left. An equal position counts as right. InvertMovement swaps which mirror setting each
        /// direction uses.
        /// </summary>
        public void FaceClosestPlayer()
        {

            Robot p = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot;
            bool faceRight;
            if (p.CurrentIgnoredAxisISZ())
            {
                faceRight = (p.Sprite.Body.Position.X - p.ClosestPlayer().Robot.Sprite.Body.Position.X > 0 ? 0 : 1) != 0;
            }
            else {
                faceRight = (p.Sprite.Body.Position.Z - p.ClosestPlayer().Robot.Sprite.Body.Position.Z > 0 ? 0 : 1) != 0;
            }
            if (faceRight)
            {
                changeWalkDir(false, true);
                if (p.InvertMovement())
                {
                    p.Sprite.MirrorHz = false;
                }
                else
                {

                    p.Sprite.MirrorHz = true;
                }
            }
            else
            {
                changeWalkDir(true, false);
                if (p.InvertMovement()){
                    p.Sprite.MirrorHz = true;
                }
                else{
                    p.Sprite.MirrorHz = false;
                }
            }
        }

        /// <summary>
        /// Does the same ClosestPlayer comparison and sets the same mirror values as
        /// FaceClosestPlayer, but leaves walkingL and walkingR alone.
        /// </summary>
        public void FaceFarthestPlayer()
        {
            Robot p = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot;
            bool left;
            if (p.CurrentIgnoredAxisISZ())
            {
                left = (p.Sprite.Body.Position.X - p.ClosestPlayer().Robot.Sprite.Body.Position.X > 0 ? 0 : 1) != 0;
            }
            else
            {
                left = (p.Sprite.Body.Position.Z - p.ClosestPlayer().Robot.Sprite.Body.Position.Z > 0 ? 0 : 1) != 0;
            }
            if (left)
            {
                if (p.InvertMovement())
                {
                    p.Sprite.MirrorHz = false;
                }
                else
                {
                    p.Sprite.MirrorHz = true;
                }
            }
            else
            {
                if (p.InvertMovement())
                {
                    p.Sprite.MirrorHz = true;
                }
                else
                {
                    p.Sprite.MirrorHz = false;
                }
            }
        }



        #endregion

        #region Overrides ... GameComponent

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // The component removes itself if the stage screen is gone, or if player 0 has no
            // robot or no life left.
            if (StageScreen.Instance == null || MM25DGame.Instance.Players[0].Robot == null || MM25DGame.Instance.Players[0].Robot.Life <= 0)
            {
                Remove();
                return;
            }
            if (Boss != null && Boss.Life > 0)
            {
                // Each slot goes Released → Pressed → JustReleased → Released, one step per frame.
                // Any other state is left as it is. A slot that starts Released shows Pressed on
                // the next frame and returns to Released two frames later.
                for (int i = 0; i < 9; i++)
                {
                    ButtonStatePlus b = pi.Get(i);
                    if (b == ButtonStatePlus.Released){
                        b = ButtonStatePlus.Pressed;
                    }
                    else if (b == ButtonStatePlus.Pressed){
                        b = ButtonStatePlus.JustReleased;
                    }
                    else if (b == ButtonStatePlus.JustReleased) {
                        b = ButtonStatePlus.Released;
                    }
                    pi.Set(b, i);
                }
            }
            
            else 
            {
                // A null boss, or a name containing one of these strings, skips OnDestroyUpdate
                // entirely. For those there is no music, timer pause or control handover from this
                // class.
                if (Boss == null || Boss.UniqueName.Contains("Enker") || Boss.UniqueName.Contains("Ballade") || Boss.UniqueName.Contains("Punk") || Boss.UniqueName.Contains("WilyMachine"))
                {
                    return;
                }
                OnDestroyUpdate(gameTime);
            }
        }

        #endregion

        #region Custom Methods
        
        private void changeWalkDir(bool left, bool right)
        {
            walkingL = left;
            walkingR = right;
        }

        #endregion
        #region IActivatable Members

        public void DoActivate(object sender)
        {
            deactivated = false;
        }

        /// <summary>
        /// Returns early if already deactivated; the flag ends up true either way.
        /// </summary>
        public void DoDeactivate(object sender)
        {
            if (deactivated)
                return;
            deactivated = true;

        }

        #endregion

        public virtual PlayerInput Control(GameTime gt, Player p)
        {
            return new PlayerInput(); ;
        }
    }
}
