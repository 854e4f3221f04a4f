/*
 * Holds the 1280 by 720 screen bounds as shared statics; MidX and MidY recompute the centre from
 * them, giving 640 and 360 by default.
 */
using Microsoft.Xna.Framework.Graphics;

namespace RighteousAxe
{
	class ScreenDimensions
	{
		static public float Width = 1280;
		static public float Height = 720;

		static public float MinX = 0;
		static public float MinY = 0;
		static public float MaxX = 1280;
		static public float MaxY = 720;

		static public float MidX
		{
			get
			{
				return (MaxX - MinX) / 2 + MinX;
			}
		}
		static public float MidY
		{
			get
			{
				return (MaxY - MinY) / 2 + MinY;
			}
		}

		public ScreenDimensions()
		{
		}
	}
}
