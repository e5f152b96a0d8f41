/*
 * Takes control of every player for a scripted sequence around Wahwee. The constructor makes
 * itself each player's Control, resets weapons, and records Wahwee's position and a mode-dependent
 * target. Update slides Wahwee sideways during the first second while it is airborne. Once the
 * fanfare started in Control has stopped, Update waits 1000 ms and switches Wahwee to RUNSCARED.
 * Six explosions then follow, each with a screen shake. From the second explosion, the lead player
 * walks right until its ProtoMan passes a threshold. Then every ProtoMan teleports out and Wahwee
 * is removed. Control turns the shared walkright, indexP and _fanfare state into each player's
 * input.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace MM25D
{
    public class Wahwee5CutScene2 : AIControl
    {
        /// <summary>
        /// Times in milliseconds of _elapsedExplotions at which each explosion fires.
        /// </summary>
        float[] explosions = new float[6];

        SoundEffectInstance _fanfare;

        Wahwee _wahwee;

        Vector3 startpos, endpos;

        /// <summary>
        /// Length of the shake after each explosion, in milliseconds.
        /// </summary>
        private float SHAKETIMER = 200f;

        /// <summary>
        /// Wait after the fanfare stops before Wahwee runs scared.
        /// </summary>
        private float FANFARETIMER = 1000f;

        float _elapsed, _elapsedExplotions, _elapsedShaking, _elapsedFanfare;

        bool walkright;

        /// <summary>
        /// Index of the player led to the right. In multiplayer, Update sets it to the rightmost
        /// player.
        /// </summary>
        int indexP = 0;

        int currentExp = 0;
        public Wahwee5CutScene2(Wahwee wahwee)
        {
            _wahwee = wahwee;

            foreach (Player p in MM25DGame.Instance.Players)
            {
                p.Control = this;
                p.ResetWeapon();
            }
            this.startpos = _wahwee.Sprite.Body.Position;
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.SINGLEPLAYER)
            {
                // Only X is used, as the end of Wahwee's slide; the Y position is kept as it is.
                this.endpos = new Vector3(1852.5f, 1100f, 0f);
            }
            else
            {
                this.endpos = new Vector3(2262.5f, 1220f, 0);
            }
            explosions[0] = 0f;
            explosions[1] = 1000f;
            explosions[2] = 2000f;
            explosions[3] = 3000f;
            explosions[4] = 4000f;
            explosions[5] = 5000f;
        }
        public override void Update(GameTime gameTime)
        {
            // Countdown of the shake. ScreenShake stays on until the countdown reaches 0 or below.
            if (this._elapsedShaking > 0f)
            {
                Globals.ScreenShake = true;
                this._elapsedShaking = this._elapsedShaking - gameTime.ElapsedGameTime.Milliseconds;
                if (this._elapsedShaking <= 0f)
                {
                    Globals.ScreenShake = false;
                }
            }
            base.Update(gameTime);
            this._elapsed = this._elapsed + gameTime.ElapsedGameTime.Milliseconds;
            if (!this._wahwee.IsOnGround() && this._elapsed <= 1000f)
            {
                // Halfway through, at 500 ms, X is midway between startpos.X and endpos.X. The
                // slide stops on landing or after 1000 ms.
                this._wahwee.Sprite.Body.Position = new Vector3(MathHelper.Lerp(this.startpos.X, this.endpos.X, this._elapsed / 1000f), this._wahwee.Sprite.Body.Position.Y, this._wahwee.Sprite.Body.Position.Z);
            }
            // _fanfare stays null until Control starts it. The RUNSCARED check keeps this wait
            // from running again after the switch.
            if (this._fanfare != null && this._fanfare.State == SoundState.Stopped && this._wahwee.State != WahweeState.RUNSCARED)
            {
                this._elapsedFanfare = this._elapsedFanfare + gameTime.ElapsedGameTime.Milliseconds;
                if (this._elapsedFanfare >= this.FANFARETIMER)
                {
                    // Until the explosions reach two, indexP is still 0 here.
                    if (this._wahwee.ClosestPlayer().Robot == MM25DGame.Instance.Players[indexP].Robot)
                    {
                        MM25DGame.Instance.Players[indexP].Robot.Sprite.setAnimationSequence("LookAround", false, 0, 0f, -1, true);
                    }
                    this._wahwee.State = WahweeState.RUNSCARED;
                }
            }
            if (this._wahwee.State == WahweeState.RUNSCARED)
            {
                this._elapsedExplotions = this._elapsedExplotions + (float)gameTime.ElapsedGameTime.Milliseconds;
                // explosions[0] is 0, so the first blast fires on the first RUNSCARED frame; the
                // next ones follow at 1000 ms steps. The currentExp < 6 check keeps the index in
                // range, and each blast restarts the shake.
                if (currentExp < 6 && this._elapsedExplotions >= explosions[currentExp])
                {
                    currentExp++;
                    this._elapsedShaking = this.SHAKETIMER;
                    AudioPlayer.PlaySfx("explosion_a");
                }
            }
            if (currentExp >= 2)
            {
                this.walkright = true;
                indexP = 0;
                    // In multiplayer, player 2 leads if it stands further right than player 1.
                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && MM25DGame.Instance.Players.Count > 1
                               && MM25DGame.Instance.Players[1].Robot.Sprite.Body.Position.X > MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.X)
                    {
                        indexP = 1;
                    }
                if (MM25DGame.Instance.Players.Count > 0)
                {
                    Player p = MM25DGame.Instance.Players[indexP];
                    if (p.Robot is ProtoMan)
                    {
                        float x = 1832.2f;
                        if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                        {
                            x = 2242.5f;
                        }
                        // The threshold is 1832.2 in single player and 2242.5 in multiplayer, and
                        // it only counts while the ProtoMan is walking.
                        if (p.Robot.Sprite.Body.Position.X > x && (p.Robot as ProtoMan).State == EnemyStates.Walk)
                        {
                            this.walkright = false;
                            (p.Robot as ProtoMan).State = EnemyStates.TeleportOutStart;
                            foreach (Player pl in MM25DGame.Instance.Players)
                            {
                                if (pl.Robot is ProtoMan)
                                {
                                    (pl.Robot as ProtoMan).State = EnemyStates.TeleportOutStart;
                                }
                            }
                            // Wahwee is removed on the same frame the teleport starts.
                            this._wahwee.Remove();
                        }

                    }

                }
            }
        }
        public override PlayerInput Control(GameTime gt, Player p)
        {
            PlayerInput res = new PlayerInput();
            // While looking around and not walking right, the player gets no input.
            if (p.Robot.Sprite.GetAnimSequence().Equals("LookAround") && !walkright)
            {
                return res;
            }
            // Control treats every robot as a ProtoMan.
            if ((p.Robot as ProtoMan).State == EnemyStates.TeleportOutStart
                || (p.Robot as ProtoMan).State == EnemyStates.TeleportOut)
            {
                return res;
            }
            // && binds before ||, so Up is held on a ladder at any height, or when idle with Y
            // below 1220.
            if ((p.Robot as ProtoMan).State == EnemyStates.Ladder || (p.Robot as ProtoMan).State == EnemyStates.Idle
                && p.Robot.Sprite.Body.Position.Y < 1220f)
            {
                res.Up = ButtonStatePlus.Pressed;
            }

            // Only the chosen lead player is walked right.
            if (MM25DGame.Instance.Players[indexP].Equals(p) && walkright)
            {
                    res.Right = ButtonStatePlus.Pressed;
            }
            float x = 1770f;
            if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
            {
                x = 2180f;
            }
            // When not walking right, players left of the limit (1770, or 2180 in multiplayer) are
            // pushed left.
            if (p.Robot.Sprite.Body.Position.X > x && !walkright && (p.Robot as ProtoMan).State != EnemyStates.TeleportOutStart
                && (p.Robot as ProtoMan).State != EnemyStates.TeleportOut)
            {
                res.Left = ButtonStatePlus.Pressed;
            }
            // An idle robot gets a fresh right press once Wahwee is coming up. After 600 ms,
            // tiptoeing robots get both directions released.
            if ((p.Robot as ProtoMan).State == EnemyStates.Idle && this._wahwee.State == WahweeState.COMINGUP && this._elapsed > 10f)
            {
                res.Left = ButtonStatePlus.Released;
                res.Right = ButtonStatePlus.JustPressed;
            }
            else if ((p.Robot as ProtoMan).State == EnemyStates.TipToe && this._wahwee.State == WahweeState.COMINGUP && this._elapsed > 600f)
            {
                res.Left = ButtonStatePlus.Released;
                res.Right = ButtonStatePlus.Released;
            }
            // The fanfare starts once, after Wahwee lands in COMINGUP and every ProtoMan is idle.
            // Player 2 is checked only in multiplayer.
            if (!walkright && this._wahwee.State == WahweeState.COMINGUP && this._fanfare == null && this._wahwee.IsOnGround() && this._elapsed > 10f)
            {
                if ((MM25DGame.Instance.Players[0].Robot as ProtoMan).State != EnemyStates.Idle ||
                    MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && (MM25DGame.Instance.Players[1].Robot as ProtoMan).State != EnemyStates.Idle)
                {
                    return res;
                }
                this._fanfare = AudioPlayer.PlayNonLoopedSfx("WilyDefeated");
            }
            return res;
        }
    }
}
