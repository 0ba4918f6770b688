/*
 * Draws filled blocks, lines, rectangle outlines, progress borders and outlined text by stretching
 * one shared white pixel texture and a shared font. Init must run before any drawing call, because
 * every other method reads those static fields. Debug shapes are queued by
 * AddDebugRect/AddDebugVector and drawn once by DrawDebugPrims, which empties the queue, so
 * callers must re-add them each frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DALROVIO
{
	public class PrimDraw
	{
		private static Texture2D s_pixel;
		private static SpriteFont s_font;
		
		
		public static void Init( GraphicsDevice gd,SpriteFont spritFont)
		{
			s_pixel = new Texture2D(gd, 1, 1);
			s_pixel.SetData(new [] { Color.White });
			s_font=spritFont;
		}
		
		public static void FillScreen( SpriteBatch batch, float alpha)
		{
			// The fill area is a fixed 480 by 800 pixel rectangle, not the device's viewport.
			var rectStatus = new Rectangle(0,0,480,800);
			batch.Draw(s_pixel, rectStatus,new Color(0,0,0,alpha));
		}
		
		public static void DrawBlock( SpriteBatch batch, Rectangle rect, Color color)
		{
			batch.Draw(s_pixel, rect, color);
		}
		
		
		/// <summary>
		/// Scales the 1x1 pixel to length by width and rotates it about its top-left corner, so the
		/// thickness lies on one side of the line. For example, (0,0) to (10,0) with width 2 gives
		/// a 10x2 block covering y 0 to 2.
		/// </summary>
		public static void DrawLine( SpriteBatch batch, float width, Color color, Vector2 point1, Vector2 point2)
		{                                            
		    var angle = (float)Math.Atan2(point2.Y - point1.Y, point2.X - point1.X);
		    var length = Vector2.Distance(point1, point2);
		
		    batch.Draw( s_pixel, point1, null, color,
		               angle, Vector2.Zero, new Vector2(length, width),
		               SpriteEffects.None, 1);
		}
		
		/// <summary>
		/// Offsets the edges by width so that each band stays inside rect. A vertical line's
		/// thickness extends toward smaller x, so the left edge starts at X+width and fills X to
		/// X+width. The bottom edge sits at Y+Height-width and fills down to Y+Height.
		/// </summary>
		public static void DrawRectangle(SpriteBatch batch, float width, Color color, Rectangle rect)
		{		
			DrawLine( batch,width,color, new Vector2(rect.X+width , rect.Y), new Vector2((rect.X+width) , rect.Y + rect.Height-width));
			DrawLine( batch,width,color, new Vector2(rect.X , rect.Y+ rect.Height-width), new Vector2(rect.X + rect.Width , rect.Y + rect.Height-width));
			DrawLine( batch,width,color, new Vector2(rect.X , rect.Y), new Vector2(rect.X + rect.Width , rect.Y));
			DrawLine( batch,width,color, new Vector2(rect.X + rect.Width , rect.Y), new Vector2(rect.X + rect.Width , rect.Y + rect.Height-width));
		}        
		
		/// <summary>
		/// Traces the border clockwise from the top-left corner, one side per quarter of progress:
		/// top, right, bottom going leftward, then left going upward. Values at or below 0 draw
		/// nothing, and values at or above 1 draw the full rectangle.
		/// </summary>
		public static void DrawProgressRectangle(SpriteBatch batch, float width, Color color, Rectangle rect,float progress)
		{		
			if(progress<=0)
				return;
			else if(progress>=1)
			{
				DrawRectangle(batch,width,color, rect);
				return;
			}
			
			if(progress>0.25f)
			{
				DrawLine( batch,width,color, new Vector2(rect.X , rect.Y), new Vector2(rect.X + rect.Width , rect.Y));
				
				if(progress>0.5f)
				{
					DrawLine( batch,width,color, new Vector2(rect.X + rect.Width , rect.Y), new Vector2(rect.X + rect.Width , rect.Y + rect.Height));
					
					if(progress>0.75f)
					{
						DrawLine( batch,width,color, new Vector2(rect.X , rect.Y+ rect.Height-width), new Vector2(rect.X + rect.Width , rect.Y + rect.Height-width));
						// At 0.9, subProgress is 1-0.15/0.25=0.4, so the left side runs from 40%
						// of the height down to the bottom.
						var subProgress = 1f -(progress - 0.75f)/(0.25f);
						DrawLine( batch,width,color, new Vector2(rect.X+width , rect.Y+ rect.Height*subProgress ), new Vector2((rect.X+width) , rect.Y + rect.Height));
					}
					else
					{
						// At 0.6, subProgress is 1-0.1/0.25=0.6, so the bottom fills from 60% of
						// the width to the right corner.
						var subProgress = 1f -(progress - 0.5f)/(0.25f);
						DrawLine( batch,width,color, new Vector2(rect.X + rect.Width*subProgress, rect.Y+ rect.Height-width), new Vector2((rect.X + rect.Width) , rect.Y + rect.Height-width));
					}
				}
				else
				{	
					var subProgress = (progress - 0.25f)/(0.25f);
					DrawLine( batch,width,color, new Vector2(rect.X + rect.Width , rect.Y), new Vector2(rect.X + rect.Width , rect.Y + rect.Height*subProgress));
				}
			}
			else
			{
				var subProgress = progress/0.25f;
				DrawLine( batch,width,color, new Vector2(rect.X , rect.Y), new Vector2(rect.X + rect.Width *subProgress, rect.Y));
			}
		}        
		
	    /// <summary>
	    /// Shapes queued for the next DrawDebugPrims call. That call draws them once and then
	    /// clears the list.
	    /// </summary>
	    private static List<DebugPrim> s_debugPrims=new List<DebugPrim>();
		
		private abstract class DebugPrim
		{
			public abstract void Draw( SpriteBatch batch,Camera cam);
		}
		
		private class DebugRect : DebugPrim
		{
			private float m_width;
			private Color m_color;
			private Vector2 m_tlPos;
			private Vector2 m_brPos;
			
			public DebugRect( Color color, Vector2 vStart, Vector2 vEnd)
			{
				m_width=1;
				m_color=color;
				// Sorting the corners makes the width and height non-negative whichever way the
				// two points were passed.
				m_tlPos= new Vector2( Math.Min(vStart.X, vEnd.X), Math.Min(vStart.Y,vEnd.Y));
				m_brPos= new Vector2( Math.Max(vStart.X, vEnd.X), Math.Max(vStart.Y,vEnd.Y));
			}
			
			
			public override void Draw( SpriteBatch batch,Camera cam)
			{
				// A null camera means the stored positions are already screen coordinates.
				var tlPos = cam==null? m_tlPos : cam.ConvertFromWorldToScreen(m_tlPos);
				var brPos = cam==null? m_brPos : cam.ConvertFromWorldToScreen(m_brPos);
				PrimDraw.DrawRectangle( batch, m_width, m_color, new Rectangle((int)tlPos.X, (int)tlPos.Y, (int)(m_brPos.X - m_tlPos.X), (int)(m_brPos.Y - m_tlPos.Y)));
			}			
		}
		
		private class DebugVector : DebugPrim
		{
			private Color m_color;
			private Vector2 m_vStart;
			private Vector2 m_vEnd;
			
			public DebugVector( Color color, Vector2 vStart, Vector2 vEnd)
			{
				m_color=color;
				m_vStart=vStart;
				m_vEnd=vEnd;
			}
			
			
			public override void Draw( SpriteBatch batch,Camera cam)
			{
				var ptStart = cam==null? m_vStart : cam.ConvertFromWorldToScreen(m_vStart);
				var ptEnd = cam==null? m_vEnd : cam.ConvertFromWorldToScreen(m_vEnd);
				PrimDraw.DrawLine( batch, 2, m_color, ptStart,ptEnd);
				// A small 4x4 box centred on the end point marks the vector's head.
				PrimDraw.DrawRectangle( batch, 1, m_color, new Rectangle((int)ptEnd.X-2, (int)ptEnd.Y-2, 4, 4));
			}			
		}
		
		public static void DrawDebugPrims( SpriteBatch batch,Camera cam)
		{
			foreach( var prim in s_debugPrims)
			{
				prim.Draw(batch,cam);
			}
			s_debugPrims.Clear();
		}
		
		public static void DrawTextScaled( float scale, SpriteBatch batch, String text,Vector2 pos, Color color, Color color2)
		{
			// The scale is doubled, so scale 1 draws text at twice the font's size.
			scale = scale*2;
		    var size = s_font.MeasureString(text) * scale;
		    // Centres the text on pos. For example, 40x10 scaled text at (100,50) starts at
		    // (80,45).
		    var topLeft = new Vector2(pos.X - (size.X / 2f), pos.Y - (size.Y / 2f));
            // Four copies in color2, offset by one pixel diagonally, form an outline. The main
            // text is drawn last at layer depth 0, on top of the outline.
            batch.DrawString(s_font, text, topLeft+ new Vector2(1,1), color2,0 ,Vector2.Zero, scale, SpriteEffects.None, 1);
            batch.DrawString(s_font, text, topLeft+ new Vector2(-1,1), color2, 0, Vector2.Zero, scale, SpriteEffects.None, 1);
            batch.DrawString(s_font, text, topLeft+ new Vector2(1,-1), color2, 0, Vector2.Zero, scale, SpriteEffects.None, 1);
            batch.DrawString(s_font, text, topLeft+ new Vector2(-1,-1), color2, 0, Vector2.Zero, scale, SpriteEffects.None, 1);
            batch.DrawString(s_font, text, topLeft, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
		}
		
		public static void DrawTextScaled( float scale, SpriteBatch batch, String text,Vector2 pos, Color color)
		{
			DrawTextScaled(scale, batch,text,pos,color, Color.Black);
		}
		
		public static void DrawText( SpriteBatch batch, String text, Vector2 pos, Color color)
		{
			// Uses a black outline and scale 1.
			DrawText(batch,text,pos,color, Color.Black);
		}
		
		public static void DrawText( SpriteBatch batch, String text,Vector2 pos, Color color, Color color2)
		{
			DrawTextScaled(1,batch,text,pos,color,color2);
		}
		
		public static void AddDebugRect(Vector2 vStart, Vector2 vEnd, Color color)
		{
			s_debugPrims.Add( new DebugRect( color,vStart, vEnd));
		}
		
		public static void AddDebugVector(Vector2 vStart, Vector2 vEnd, Color color)
		{
			s_debugPrims.Add( new DebugVector( color,vStart, vEnd));
		}
	}
}
