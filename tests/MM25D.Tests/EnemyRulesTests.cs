using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MM25D.Tests
{
    /// <summary>
    /// Enemies of TornadoMan's stage keep their rounds: the umbrella spawner sends a new umbrella
    /// once the last one is gone, and a deflated balloon slows down before it turns.
    /// </summary>
    public class EnemyRulesTests
    {
        [Fact]
        public void AnUmbrellaComesAgainAfterTheLastIsGoneAndABalloonSlowsBeforeItTurns()
        {
            Isolated.Run(UmbrellaAndBalloon);
        }

        private static void UmbrellaAndBalloon()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToStoryStage(2, 1);
                // Past the section's start to the umbrella spawner; the player is kept alive.
                game.Player1.NewBody.Body.Position = new Vector3(720, 10, 0);
                game.Hold(Keys.Right);
                game.Until(() => { game.Player1.Life = 28; return game.Player1.NewBody.Position.X > 950; }, 600);
                game.Hold();
                game.Until(() => { game.Player1.Life = 28; return game.Game.Components.OfType<Nombrellan>().Any(); }, 600);
                game.Game.Components.OfType<Nombrellan>().First().Kill();
                game.Until(() => { game.Player1.Life = 28; return game.Game.Components.OfType<Nombrellan>().Any(); }, 400);

                game.Player1.NewBody.Body.Position = new Vector3(1330, 10, 0);
                game.Until(() => game.Game.Components.OfType<BallonbooDeflated>().Any(), 600);
                BallonbooDeflated balloon = game.Game.Components.OfType<BallonbooDeflated>().First();
                game.Until(() => Math.Abs(balloon.Sprite.Body.LinearVelocity.X) > 150, 120);
                float last = balloon.Sprite.Body.LinearVelocity.X;
                bool turned = false;
                for (int i = 0; i < 300 && !balloon.IsRemoved(); i++)
                {
                    game.Frames(1);
                    game.Player1.Life = 28;
                    float speed = balloon.Sprite.Body.LinearVelocity.X;
                    Assert.True(Math.Abs(speed - last) < 20, "the balloon's speed jumped from " + last + " to " + speed);
                    turned |= Math.Sign(speed) != Math.Sign(last);
                    last = speed;
                }
                Assert.True(turned);
            }
        }
    }
}
