/*
 * Plays the short scene before the fortress: it spawns Roll, or Auto when either player uses Roll,
 * with a Rush Coil. It replaces each player's control with a plain AIControl and shows a dialogue
 * line after 2 seconds. At 10 seconds it teleports the players out and removes the text and itself
 * from the game components. A first key press only shows the skip prompt; a second one starts a
 * fade to black and removes the same components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MM25D
{
  public class BeforeFortressCutScene : AIControl
  {
    private enum SkipState
    {
      NotAsked,
      Asked,
      Exiting
    }

    CutSceneText text;
    CutSceneText skiptext;
    Robot r;
    RushCoil rc;
    SkipState skipping;

    float _elapsed;

    public BeforeFortressCutScene()
    {
      MM25DContentLibBase.SpawnableParameters_Player sParamPlayer = new MM25DContentLibBase.SpawnableParameters_Player();
      sParamPlayer.ClassName = "Roll";
      sParamPlayer.Position = new Vector3(-20f, -12.5f, 0f);
      sParamPlayer.UniqueName = "roll";

      //if it is a botechero character
      if (MM25DGame.Instance.Players[0].Robot is Roll ||
        (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && MM25DGame.Instance.Players[1].Robot is Roll))
      {
        r = new Auto();
        (r as Auto).InitCutscene(sParamPlayer);
      }
      else
      {
        r = new Roll();
        (r as Roll).InitCutscene(sParamPlayer);
      }

      // Hides every player's energy overlay and hands each player a base AIControl for the length
      // of the scene.
      foreach (Player p in MM25DGame.Instance.Players)
      {
        p._overlayEnergyDisplay.ToDraw = false;
        (p.Robot as ProtoMan).Parameters.mirrored = true;
        p.Control = new AIControl();
      }

      rc = new RushCoil(r);
      rc.Init(new Vector3(-5f, -15f, 0f), "roll coil", true, -10f, true);

      text = new CutSceneText();

      skiptext = new CutSceneText();
      skiptext.DestroyOnFinish = true;
      skiptext.ShowBlackBox = false;

      skiptext.Center = true;
      skiptext.TextPosition = new Vector2(605, 10);
      skiptext.Texts.Add(new Text("Press Start or Shoot to Skip", 10000));

      text.Alpha = 205;
      if (MM25DGame.Instance.Players[0].Robot is Roll || 
        (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && MM25DGame.Instance.Players[1].Robot is Roll))
        text.Texts.Add(new Text("Auto:\nI've managed to repair Rush, you should take him with you to Dr. Wily's fortress.\nHe should come in handy there.", 8000));
      else
        text.Texts.Add(new Text("Roll:\nWe've managed to repair Rush, you should take him with you to Dr. Wily's fortress.\nHe should come in handy there.", 8000));
    }

    public override void Update(GameTime gameTime)
    {
      base.Update(gameTime);

      // Time stops counting once skipping begins, so the 10-second ending cannot also fire after a
      // skip.
      if (skipping != SkipState.Exiting)
        _elapsed += gameTime.ElapsedGameTime.Milliseconds;

      // Tested before the prompt block, so a press in Asked moves straight to Exiting, and the
      // next check then sees Exiting and does not add the prompt again.
      if (InputHappened() && skipping == SkipState.Asked)
      {
        skipping = SkipState.Exiting;
        FadeToBlackPopUp pu = new FadeToBlackPopUp(USE.ENDOFLEVEL);
        MM25DGame.ScreenManager.AddScreen(pu, null);
        MM25DGame.Instance.Components.Remove(text);
        MM25DGame.Instance.Components.Remove(this);
        MM25DGame.Instance.Components.Remove(skiptext);
      }

      if (InputHappened() && skipping != SkipState.Exiting)
      {
        MM25DGame.Instance.Components.Add(skiptext);
        skipping = SkipState.Asked;
      }

      // The Contains check stops the dialogue from being added a second time on later ticks.
      if (_elapsed >= 2000 && !MM25DGame.Instance.Components.Contains(text) && skipping != SkipState.Exiting)
      {
        MM25DGame.Instance.Components.Add(text);
      }

      if (_elapsed >= 10000)
      {
        foreach (Player p in MM25DGame.Instance.Players)
        {
          (p.Robot as ProtoMan).State = EnemyStates.TeleportOutStart;
          rc.Teleport = true;
        }
        MM25DGame.Instance.Components.Remove(text);
        MM25DGame.Instance.Components.Remove(this);
        MM25DGame.Instance.Components.Remove(skiptext);
      }
    }

    private bool InputHappened()
    {
      if (MM25DGame.ScreenManager.PressStartOrShoot() || MM25DGame.ScreenManager.input1.IsThereANewKeyPress() ||
          MM25DGame.ScreenManager.input2.IsThereANewKeyPress())
        return true;
      return false;
    }
  }
}
