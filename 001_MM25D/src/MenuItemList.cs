/*
 * Draws a menu entry that shows, beside its own label, one string taken from a list, placed 30
 * percent of the item width to the right of the left border texture. The entry is picked by
 * rounding ListIndex up, and the number of visible characters grows with Alpha, so the text fills
 * in as the item fades in.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class MenuItemList : MenuItemBase
    {
        // fügt neben dem Menustring noch einen weiteren String aus einer Liste hinzu
        private List<string> _list = new List<string>();
        public List<string> List
        {
            get { return _list; }
        }
        public float ListIndex;
        public Vector2 ListTextPosition;

        public TextDrawer ListTextDrawer = new TextDrawer();

        public MenuItemList()
        {

        }

        public override void Draw(bool drawBorder, GameTime gameTime)
        {
            TextDrawer.Align = TextDrawer.TextAlign.Left;

            base.Draw(drawBorder, gameTime);

            // 30% wert für die liste
            Vector2 listPosition = Position + new Vector2(_txtMenuPointLeft.Width + Size.X * 0.3f, 0.0f);

            ListTextDrawer.Alpha = Alpha;
            // Example: ListIndex 0.2 rounds up to entry 1, and with Alpha 0.5 an entry of 10
            // characters shows 5 of them. The list must hold an entry at the rounded-up index, or
            // the indexer throws.
            ListTextDrawer.MaxCharacterToDraw = (int)(_list[(int)(System.Math.Ceiling(ListIndex))].Length * Alpha);
            ListTextDrawer.Transform = Transform;
            ListTextDrawer.Rect = new Rectangle((int)(listPosition.X), (int)(listPosition.Y), (int)Size.X, (int)Size.Y);
            ListTextDrawer.Text = _list[(int)(System.Math.Ceiling(ListIndex))];
            ListTextDrawer.Draw(gameTime);
        }
    }
}
