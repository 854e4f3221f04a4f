using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RighteousAxe
{
	/// <summary>
	/// A text label: fontPosition is the point of the text that its alignment names, e.g. the
	/// centre for MiddleCenter or the bottom-left corner for BottomLeft.
	/// </summary>
	class TextHelper
	{
		private SpriteFont font;
		private string fontText;
		private TextAlignment alignment;
		private float scale;
		private Vector2 origin;

		public Vector2 fontPosition;
		public Color fontColor;
		public float Depth;
		public bool Visible = true;

		/// <summary>
		/// Setting the text also recalculates where it is anchored.
		/// </summary>
		public string FontText
		{
			get { return fontText; }
			set { fontText = value; RecalculateMetrics(); }
		}

		public TextHelper(SpriteFont font, string text, Vector2 position, float scale, Color color)
			: this(font, text, position, TextAlignment.TopLeft, scale, color)
		{
		}

		public TextHelper(SpriteFont font, string text, Vector2 position, TextAlignment alignment, float scale, Color color)
		{
			this.font = font;
			this.alignment = alignment;
			this.scale = scale;
			fontPosition = position;
			fontColor = color;
			FontText = text;
		}

		/// <summary>
		/// Measures the text and moves the origin to the point its alignment names.
		/// </summary>
		public void RecalculateMetrics()
		{
			Vector2 size = font.MeasureString(fontText);
			switch (alignment)
			{
				case TextAlignment.TopLeft:			origin = Vector2.Zero; break;
				case TextAlignment.MiddleLeft:		origin = new Vector2(0, size.Y / 2); break;
				case TextAlignment.BottomLeft:		origin = new Vector2(0, size.Y); break;
				case TextAlignment.TopCenter:		origin = new Vector2(size.X / 2, 0); break;
				case TextAlignment.MiddleCenter:	origin = size / 2; break;
				case TextAlignment.BottomCenter:	origin = new Vector2(size.X / 2, size.Y); break;
				case TextAlignment.TopRight:		origin = new Vector2(size.X, 0); break;
				case TextAlignment.MiddleRight:		origin = new Vector2(size.X, size.Y / 2); break;
				case TextAlignment.BottomRight:		origin = size; break;
			}
		}

		public void Draw(SpriteBatch spriteBatch)
		{
			if (Visible)
			{
				spriteBatch.DrawString(font, fontText, fontPosition, fontColor, 0, origin, scale, SpriteEffects.None, Depth);
			}
		}
	}
}
