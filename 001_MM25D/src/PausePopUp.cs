/*
 * Pause overlay that shows the in-game main menu and freezes play while it is on the stack.
 * EnterScreen disables every component except menus, the ScreenManager and MeshObjects, and
 * UnloadContent, which ScreenManager calls on removal, enables them again. HandleInput closes the
 * pause on cancel, Escape or jump unless another menu is still visible.
 */
using MM25D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MM25D
{
	class PausePopUp : GameScreen
	{
		public PausePopUp()
		{
			IsPopup = true;
		}

		public override void EnterScreen()
		{
			Menu_IngameMain.Show(this);
			foreach (GameComponent components in MM25DGame.Instance.Components)
			{
				if (!(components is Menu) && !(components is ScreenManager) && !(components is MeshObject))
				{
					components.Enabled = false;
				}
			}
			base.EnterScreen();
		}

		public override void LoadContent()
		{
			base.LoadContent();
		}

		public override void HandleInput(InputState input)
		{
			base.HandleInput(input);
			PlayerIndex pi;
			if (input.IsNewKeyPress(null, Configuration.inputButtons.CANCEL, out pi) || input.IsNewKeyPress(Keys.Escape, null, out pi) || input.IsNewKeyPress(null, Configuration.inputButtons.JUMP, out pi))
			{
				// With the main menu open, a press hides it and pops every PausePopUp that is on
				// top.
				if (Menu_IngameMain.Visible == true)
				{
					Menu_IngameMain.Hide();
					input.ResetControllers();
					while (MM25DGame.ScreenManager.Peek().GetType() == typeof(PausePopUp))
					{
						MM25DGame.ScreenManager.Pop();
					}
				}
				// If any other Menu component is still visible, the pause stays open and the press
				// is left to that menu.
				foreach (GameComponent c in MM25DGame.Instance.Components)
				{
					if (c is Menu && (c as Menu).Visible == true)
					{
						return;
					}

				}
				while (MM25DGame.ScreenManager.Peek().GetType() == typeof(PausePopUp))
				{
					MM25DGame.ScreenManager.Pop();
				}
				Menu_IngameMain.Hide();
			}
		}

		public override void UnloadContent()
		{
			foreach (GameComponent components in MM25DGame.Instance.Components)
			{
				if (!(components is Menu) && !(components is ScreenManager) && !(components is MeshObject))
				{
					components.Enabled = true;
				}
			}
			base.UnloadContent();
		}
	}
}
