/*
 * Drives the last player's robot as a Ballade boss in a repeating cycle: it jumps toward the
 * closest player a random 2 to 4 times, dashes with a slide, turns around when the slide meets a
 * low wall, stops, waits and then shoots. Control picks the next action once the robot is on the
 * ground and free, and writes button presses into one shared PlayerInput. Update ages those
 * presses each tick, steers the jump's horizontal position, and detects the wall hit. State passes
 * between the two through flags: jumping, _gonnaDash, changedDir, willShoot and shoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

namespace MM25D
{
  /// <summary>
  /// A control which can be given to a player (or an AI bot),
  /// which defines a reaction depending on the Robot's current state and actions etc.
  /// </summary>
  public class BalladeAIControl : AIControl
  {
    /// <summary>
    /// Look-ahead distance for the wall raycast in Walk.
    /// </summary>
    public int DISTANCEFROMWALLTOTURNAROUND = 20;
    public float JUMPTIME = 2000;

    Ballade b;
    bool jumping;
    bool shoot;
    bool willShoot;
    float _elapsedPreShooting;
    PlayerInput pi;

    /// <summary>
    /// Milliseconds since the current jump started; Update uses it both to end the jump and to
    /// drive the horizontal lerp.
    /// </summary>
    float jumpTimer;

    float DELAYTIME = 117;
    float DELAYPREDASH = 50;
    System.Random rand;
    float timer;
    float _elapsedPreDash;
    bool startAI;
    /// <summary>
    /// Number of jumps before the next dash, re-rolled from 2 to 4 each time a dash is queued.
    /// </summary>
    int JUMPS;
    int jumpsInARow;
    bool _gonnaDash;
    /// <summary>
    /// Milliseconds the robot stands still after turning before shoot is set.
    /// </summary>
    float PAUSEPRESHOOTING = 400f;

    bool changedDir;

    public bool CanShoot()
    {
      // True only when both base-class timers are exactly zero.
      return _elapsedShootTime == 0 && _elapsedSlideTime == 0;
    }

    Vector3 target;
    Vector3 source;

    public BalladeAIControl()
    {
      pi = new PlayerInput();
      timer = DELAYTIME;
      rand = new System.Random();

      // The boss is taken to be the last entry in Players; a robot that is not a Ballade leaves b
      // null, and Update then does nothing past base.Update.
      Robot robot = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot;
      b = robot as Ballade;

      JUMPS = rand.Next(2, 5);

      if (b != null)
      {
        b.SlidingTime = 999;
      }
      Boss = robot;
    }

    public void Remove()
    {
      this.Enabled = false;
      base.Remove();
    }

    /// <summary>
    ///Ala Game Maker's step event
    /// </summary>
    /// <param name="gameTime"></param>
    public override void Update(GameTime gameTime)
    {
      base.Update(gameTime);
      
      if(b == null)
        return;

      if (willShoot)
      {
        // While a shot is pending, Update returns early, so the jump, wall and button-aging steps
        // wait until the 400 ms pause ends.
        _elapsedPreShooting += gameTime.ElapsedGameTime.Milliseconds;

        if (_elapsedPreShooting >= PAUSEPRESHOOTING)
        {
          willShoot = false;
          shoot = true;
          _elapsedPreShooting = 0;
        }

        return;
      }

      if (jumping)
      {
        jumpTimer += gameTime.ElapsedGameTime.Milliseconds;

        // The jump ends only after 500 ms and once the robot is Idle again; until then X is forced
        // along the line from source to target, e.g. at 445 ms it is halfway (445/890).
        if (jumpTimer >= 500 && b.State == EnemyStates.Idle)
        {
          jumping = false;
          b.NewBody.Body.LinearVelocity = Vector3.Zero;
        }
        else
          b.NewBody.Body.Position = new Vector3(MathHelper.Lerp(source.X, target.X, jumpTimer/890), b.NewBody.Body.Position.Y, b.NewBody.Body.Position.Z);
      }

      //Destroyed Alive
      if (b == null || b.Life <= 0)
      {
        OnDestroyUpdate(gameTime);
        return;
      }

      if (b.State == EnemyStates.Sliding)
      {
        // Casts toward the facing side (flipped when InvertMovement is true) for a low wall 12
        // units away; a hit reverses facing, and changedDir then stops the slide below.
        if (b.NewBody.rayCastLowerWall(12, (b.InvertMovement() ? !b.Sprite.MirrorHz : b.Sprite.MirrorHz) ? MM25DGame.Instance.Camera.Right(b) : -MM25DGame.Instance.Camera.Right(b), true))
        {
          if (b.Sprite.MirrorHz && b.IsOnGround() && !b.Attacking && b.State == EnemyStates.Sliding)
          {
            changeWalkDir(true, false);
          }
          else if (b.IsOnGround() && !b.Attacking && b.State == EnemyStates.Sliding)
          {
            changeWalkDir(false, true);
          }
        }
      }

      // Ages the nine buttons one step per tick, so a press set by Control turns into a release
      // over the following frames.
      for (int i = 0; i < 9; i++)
      {
        ButtonStatePlus bsp = pi.Get(i);

        if (bsp == ButtonStatePlus.PressedZero)
          bsp = ButtonStatePlus.Pressed;
        else if (bsp == ButtonStatePlus.Pressed)
          bsp = ButtonStatePlus.JustReleased;
        else if (bsp == ButtonStatePlus.JustReleased)
          bsp = ButtonStatePlus.Released;

        pi.Set(bsp, i);
      }

      // Jump stays held for the whole jump.
      if (b.State == EnemyStates.Jump || jumping)
      {
        pi.Jump = ButtonStatePlus.Pressed;
      }

      if (changedDir)
      {
        b.CancelSlide();
        b.State = EnemyStates.Idle;
        b.NewBody.Body.LinearVelocity = Vector3.Zero;
        // Turning around queues a shot, which fires after PAUSEPRESHOOTING.
        willShoot = true;

        changedDir = false;
      }

    }

    /// <summary>
    /// Returns a control for controlling a robot.
    /// </summary>
    /// <returns></returns>
    public override PlayerInput Control(GameTime gt, Player pl)
    {
      if (_gonnaDash)
      {
        // After a dash is queued, the robot waits 170 ms and then slides; every other decision is
        // skipped until then.
        _elapsedPreDash += gt.ElapsedGameTime.Milliseconds;

        if (_elapsedPreDash >= 170)
        {
          _elapsedPreDash = 0;
          _gonnaDash = false;
          Slide(pi);
        }

        return pi;
      }

      if (MM25DGame.Instance.Players.Count < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1))
      {
        // Returns null until enough players exist: two in multiplayer mode, otherwise one.
        return null;
      }

      Ballade b = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot as Ballade;

      if (willShoot)
      {
        return pi;
      }

      if (b != null && b.IsOnGround() && b.State != EnemyStates.Sliding && !b.Attacking && b.State != EnemyStates.TeleportL && b.State != EnemyStates.Teleport)
      {
        startAI = true;
        timer += gt.ElapsedGameTime.Milliseconds;
        //Behaviour regardless of player position
        if ((!deactivated && timer > DELAYTIME && (shoot || jumpsInARow < JUMPS)) || (!deactivated && timer > DELAYPREDASH))
        {
          if (shoot)
          {
            timer -= DELAYTIME;
            Shoot(pi);
          }
          else if (jumpsInARow < JUMPS)
          {
            timer -= DELAYTIME;
            Jump(pi);
          }
          else
          {
            timer -= DELAYPREDASH;
            JUMPS = rand.Next(2, 5);
            FaceClosestPlayer();
            _gonnaDash = true;
          }

          return pi;
        }
      }

      if (b != null && b.State == EnemyStates.Jump && startAI)
      {
        Walk(pi);
      }

      return pi;
    }

    private void Walk(PlayerInput pi)
    {
      if (changedDir)
        return;

      Robot pm = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot;
      ProtoMan protoman = pm as ProtoMan;

      if (protoman.State == EnemyStates.TeleportL)
        return;

      //Wall right
      if (!pm.InvertMovement() || !protoman.NewBody.rayCastWall(DISTANCEFROMWALLTOTURNAROUND, pm.Sprite.MirrorHz ? -MM25DGame.Instance.Camera.Right(pm) : MM25DGame.Instance.Camera.Right(pm)))
      {
        if (walkingL)
          pi.Left = ButtonStatePlus.Pressed;
        else
          pi.Right = ButtonStatePlus.Pressed;
      }
    }

    private void changeWalkDir(bool left, bool right)
    {
      walkingL = left;
      walkingR = right;

      if (left)
        b.Sprite.MirrorHz = false;
      else
        b.Sprite.MirrorHz = true;

      changedDir = true;
    }

    /// <summary>
    /// Sets the press only when Idle and not attacking; otherwise shoot stays true and Control
    /// retries on a later tick.
    /// </summary>
    private bool Shoot(PlayerInput pi)
    {
      if (!b.Attacking && b.State == EnemyStates.Idle)
      {

        pi.Shoot = ButtonStatePlus.JustPressed;
        shoot = false;
        return true;
      }

      return false;
    }

    private bool Jump(PlayerInput pi)
    {
      if(!b.IsOnGround() || b.State == EnemyStates.Jump || b.Attacking)
        return false;

      FaceClosestPlayer();
      // Captures the closest player's position as the jump target; Update moves X from source
      // toward it.
      target = b.ClosestPlayer().Robot.Sprite.Body.Position;
      source = b.NewBody.Body.Position;
      jumpTimer = 0;
      jumping = true;
      jumpsInARow++;

      pi.Jump = ButtonStatePlus.JustPressed;
      return true;
    }

    private bool Slide(PlayerInput pi)
    {
      Robot pm = MM25DGame.Instance.Players[MM25DGame.Instance.Players.Count - 1].Robot;
      ProtoMan protoman = pm as ProtoMan;

      // Resets the jump count even when the slide itself is refused.
      jumpsInARow = 0;

      if (!protoman.IsOnGround() || protoman.State == EnemyStates.Sliding)
        return false;

      pm.Sprite.Body.LinearVelocity = new Vector3(0f, 0f, 0f);
      // Jump and Down are pressed together to start the slide.
      pi.Jump = ButtonStatePlus.JustPressed;
      pi.Down = ButtonStatePlus.Pressed;
      return true;
    }
  }
}
