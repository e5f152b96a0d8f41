/*
 * Drives the game-over choice between continuing the failed stage, going to stage select and
 * returning to the title screen. Each item's key handler only records the choice and hides the
 * menu. Once the menu is hidden, the state handler carries out the choice by popping the game-over
 * screen. It then either rebuilds players and reloads the stage, or discards the players and
 * pushes a new screen. Continue reads the stage name from the parent passed to Show, so that
 * parent has to be a GameOverScreen. After any outcome, lingering explosion effects are removed
 * from the game's components.
 */
using System;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public static class Menu_GameOver
    {
        /// <summary>
        /// True in every menu state except hidden, including while a hide is still in progress.
        /// </summary>
        public static bool Visible
        {
            get { return _menu.CurrentState != MM25D.Menu.State.hidden; }
        }

        public static Menu Menu
        {
            get { return _menu; }
        }

        private static Menu _menu = new Menu();
        private static Actions _action = Actions.nothing;
        private enum Actions
        {
            nothing,
            cont,
            stageselect,
            quit
        }

        /// <summary>
        /// Screen that opened the menu; only the continue branch uses it, casting it to
        /// GameOverScreen to get the stage name.
        /// </summary>
        private static GameScreen _parent;

        public static void Init()
        {
            _menu.OnStateChanged += new MM25D.Menu.StateChangedEventHandler(_menuMain_OnStateChanged);

            MenuItemSimple mp_Continue = new MenuItemSimple();
            mp_Continue.TextDrawer.Text = "Continue";
            mp_Continue.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Continue_OnKeyDown);
            _menu.MenuPoints.Add(mp_Continue);
            MenuItemSimple mp_StageS = new MenuItemSimple();
            mp_StageS.TextDrawer.Text = "Stage Select";
            mp_StageS.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_StageS_OnKeyDown);
            _menu.MenuPoints.Add(mp_StageS);
            MenuItemSimple mp_Exit = new MenuItemSimple();
            mp_Exit.TextDrawer.Text = "Title Screen";
            mp_Exit.OnKeyDown += new MenuItemBase.KeyDownEventHandler(mp_Exit_OnKeyDown);
            _menu.MenuPoints.Add(mp_Exit);
            _menu.CalcSize(200);
        }

        public static void Show(GameScreen parent)
        {
            _menu.Centered = true;
            _parent = parent;
            // Show does nothing more while the menu is already visible, so a repeated call only
            // updates the parent and the centering.
            if (_menu.CurrentState == MM25D.Menu.State.hidden)
                _menu.Show(null);
        }

        public static void Hide()
        {
            _menu.Hide();
        }

        private static void mp_Continue_OnKeyDown(object sender)
        {
            // Only confirm is handled and no item has a cancel path, so the player must pick one
            // of the three items.
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.cont;
                _menu.Hide();
            }
        }

        private static void mp_StageS_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.stageselect;
                _menu.Hide();
            }
        }

        private static void mp_Exit_OnKeyDown(object sender)
        {
            if (MM25DGame.ScreenManager.PressStartOrShoot())
            {
                _action = Actions.quit;
                _menu.Hide();
            }
        }

        private static void _menuMain_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.State == MM25D.Menu.State.hidden)
            {
                switch (_action)
                {
                    case Actions.cont:
                        // Removes the game-over screen before the stage is loaded again.
                        MM25DGame.ScreenManager.Pop();
                        // Wily stages skip the boss lookup and are reloaded with false as
                        // LoadingScreen.Load's second argument.
                        if ((_parent as GameOverScreen)._stageName.Contains("Wily"))
                        {
                            // Players are created only when none remain, so any existing Player
                            // objects carry over into the retried stage.
                            if (MM25DGame.Instance.Players.Count == 0)
                            {
                                Player player1 = new Player();
                                // Robot names come from the saved robot list at the indexes chosen
                                // for each player; player two is created only in multiplayer mode.
                                player1.RobotName = Configuration.Data.Save.availableRobots[Globals.robotp1];
                                player1.PlayerIndex = (int)PlayerIndex.One;
                                // PlayerIndex values are stored as ints, so player one is 0 and
                                // player two is 1.
                                MM25DGame.Instance.Players.Add(player1);
                                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                                {
                                    Player player2 = new Player();
                                    player2.PlayerIndex = (int)PlayerIndex.Two;
                                    player2.RobotName = Configuration.Data.Save.availableRobots[Globals.robotp2];
                                    MM25DGame.Instance.Players.Add(player2);
                                }
                            }
                            LoadingScreen.Load(MM25DGame.ScreenManager, false, null, new StageScreen(MM25DGame.Instance, (_parent as GameOverScreen)._stageName, null));
                        }
                        else
                        {
                            int defeatedStage = 0;
                            // The boss name is the stage name up to its last underscore, e.g.
                            // SnakeMan_2 gives SnakeMan; a name with no underscore is used whole.
                            int tmp = (_parent as GameOverScreen)._stageName.LastIndexOf("_");
                            string bossName = (_parent as GameOverScreen)._stageName;
                            if (tmp != -1)
                                bossName = (_parent as GameOverScreen)._stageName.Substring(0, tmp);
                            // Maps the boss name to its slot in defeatedStages; any name not
                            // listed leaves the slot at 0.
                            switch (bossName)
                            {
                                case "ShadowMan":
                                    defeatedStage = 0;
                                    break;
                                case "SnakeMan":
                                    defeatedStage = 1;
                                    break;
                                case "TimeMan":
                                    defeatedStage = 2;
                                    break;
                                case "PharaohMan":
                                    defeatedStage = 3;
                                    break;
                        case "StarMan":
                                    defeatedStage = 5;
                                    break;
                                case "QuickMan":
                                    defeatedStage = 6;
                                    break;
                                case "TornadoMan":
                                    defeatedStage = 7;
                                    break;
                                case "SplashWoman":
                                    defeatedStage = 8;
                                    break;
                            }
                            // Both branches build the same players; they differ only in the second
                            // argument to LoadingScreen.Load, false for a boss already defeated
                            // and true otherwise.
                            if (Configuration.Data.Save.defeatedStages[defeatedStage])
                            {
                                
                                Player player1 = new Player();
                                player1.RobotName = Configuration.Data.Save.availableRobots[Globals.robotp1];
                                player1.PlayerIndex = (int)PlayerIndex.One;
                                MM25DGame.Instance.Players.Add(player1);
                                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                                {
                                    Player player2 = new Player();
                                    player2.PlayerIndex = (int)PlayerIndex.Two;
                                    player2.RobotName = Configuration.Data.Save.availableRobots[Globals.robotp2];
                                    MM25DGame.Instance.Players.Add(player2);
                                }
                                LoadingScreen.Load(MM25DGame.ScreenManager, false, null, new StageScreen(MM25DGame.Instance, (_parent as GameOverScreen)._stageName, null));
                            }
                            else
                            {
                                Player player1 = new Player();
                                player1.PlayerIndex = (int)PlayerIndex.One;
                                player1.RobotName = Configuration.Data.Save.availableRobots[Globals.robotp1];
                                MM25DGame.Instance.Players.Add(player1);
                                if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                                {
                                    Player player2 = new Player();
                                    player2.PlayerIndex = (int)PlayerIndex.Two;
                                    player2.RobotName = Configuration.Data.Save.availableRobots[Globals.robotp2];
                                    MM25DGame.Instance.Players.Add(player2);
                                }
                                LoadingScreen.Load(MM25DGame.ScreenManager, true, null, new StageScreen(MM25DGame.Instance, (_parent as GameOverScreen)._stageName, null));
                            }
                        }
                        break;
                    case Actions.stageselect:
                        // The players are removed and the list is cleared before a fresh stage
                        // select screen is pushed.
                        for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                            MM25DGame.Instance.Players[i].Remove();
                        MM25DGame.Instance.Players.Clear();
                        MM25DGame.ScreenManager.Pop();
                        // The new stage select screen keeps the game's mode: multiplayer and
                        // challenge carry over, and any other mode falls back to single-player.
                        if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                            MM25DGame.ScreenManager.AddScreen(new StageSelectScreen(StageSelectScreen.Mode.MULTIPLAYER), null);
                        else if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.CHALLENGE)
                            MM25DGame.ScreenManager.AddScreen(new StageSelectScreen(MM25DGame.Instance.MultiplayerMode), null);
                        else
                            MM25DGame.ScreenManager.AddScreen(new StageSelectScreen(StageSelectScreen.Mode.SINGLEPLAYER), null);
                        break;
                    case Actions.quit:
                        // Returning to the title also ends a time attack, clearing its flag,
                        // weapon flags and E-tank count so the next game starts without them.
                        for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                            MM25DGame.Instance.Players[i].Remove();
                        MM25DGame.Instance.Players.Clear();
                        if (Globals._TimeAttackSettings.IsTimeAttack != 0)
                        {
                            Globals._TimeAttackSettings.IsTimeAttack = 0;
                            Globals._TimeAttackSettings.WeaponFlags = WeaponModifierFlags.None;
                            Globals._TimeAttackSettings.ETankCount = 0;
                        }
                        MM25DGame.ScreenManager.Pop();

                        MM25DGame.ScreenManager.AddScreen(new TitleScreen(MM25DGame.Instance), null);
                        break;

                }
                // Reset so the next hidden state does nothing unless a new choice has been made.
                _action = Actions.nothing;

                // Explosions are gathered into a separate list first; if Remove takes them out of
                // Components, removing them inside the foreach would change the collection while
                // it is being enumerated.
                System.Collections.Generic.List<ExplosionEffect> exp = new System.Collections.Generic.List<ExplosionEffect>();
                
                foreach (GameComponent component in MM25DGame.Instance.Components)
                {
                    // Matches the exact type only, so subclasses of ExplosionEffect are left in
                    // place.
                    if (component.GetType().Equals(typeof(ExplosionEffect)))
                        exp.Add((ExplosionEffect)component);
                }

                for (int i = 0; i < exp.Count; i++)
                    exp[i].Remove();
            }
        }
    }
}
