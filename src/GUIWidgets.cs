/*
 * Static helpers for Unity's immediate-mode GUI. They draw framed controls and textured progress
 * bars, so they must be called from OnGUI every frame. Each control helper returns the value the
 * user set that frame, and the caller keeps it and passes it back next frame. Most helpers assign
 * GUI.skin before drawing, and that skin stays in effect for whatever the caller draws next. The
 * bar helpers draw a full background, then show a left-hand share of the foreground by clipping it
 * in a narrower GUI group.
 */
using UnityEngine;


public class GUIWidgets {

		/// <summary>
		/// Pixel sizes used by the x/y overloads. The Rect overloads size themselves from the
		/// caller's rectangle instead.
		/// </summary>
		public const int sliderWidth = 250;
		public const int sliderHeight = 80;
		public const int progressBarWidth = 512;
		public const int progressBarHeight = 128;
		
	
		/// <summary>
		/// These textures load once, when the class is first used. A direct cast throws if the
		/// asset is not a Texture2D, while the 'as' loads below give null instead.
		/// </summary>
		private static Texture2D progressBackground = (Texture2D)Resources.Load("textures/rounded_rect_outer");
		private static Texture2D progressForeground = (Texture2D)Resources.Load("textures/rounded_rect_inner");
		private static Texture2D pBack = (Texture2D)Resources.Load("textures/GUI/loader_off");
		private static Texture2D pFore = (Texture2D)Resources.Load("textures/GUI/loader_on");
		
		private static Texture2D songProgressBack = Resources.Load("textures/GUI/progress_off") as Texture2D;
		private static Texture2D songProgressGreen = Resources.Load("textures/GUI/progress_green") as Texture2D;
		private static Texture2D songProgressBlue = Resources.Load("textures/GUI/progress_blue") as Texture2D;
	
		private static Texture2D multiProgressBack = Resources.Load("textures/GUI/reserve_off") as Texture2D;
		private static Texture2D multiProgressFront = Resources.Load("textures/GUI/reserve_blue_steps") as Texture2D;
	
	
	/// <summary>
	/// Draws an 80-pixel box at (x, y), the value with two decimals from y+50 and the slider from
	/// y+40, inset 10 pixels on each side.
	/// </summary>
	public static float LabeledSlider(int x, int y, string label_, float minVal, float maxVal, float curVal)
			{
				GUI.skin = GUISkins.instance().defaultMediumSkin;
				Rect rect = new Rect(x, y, sliderWidth, sliderHeight);
				GUI.Box(rect, label_);
				Rect vVal = new Rect(x, y + 50, sliderWidth -20, 30);
				GUI.Label(vVal, string.Format("{0:F2}", curVal));
				Rect slideR = new Rect(x + 10, y + 40, sliderWidth -20, 20);
				return GUI.HorizontalSlider(slideR, curVal, minVal, maxVal);
			}
		
		/// <summary>
		/// Raises the height to at least three label lines of the small skin and draws the box at
		/// full height. It then uses thirds: the value goes in the middle third and the slider in
		/// the bottom third. Example: a 20-pixel label and pos.height 40 give a height of 60, so
		/// the value sits at y+19.8 and the slider at y+39.6.
		/// </summary>
		public static float LabeledSlider(Rect pos, string label_, float minVal, float maxVal, float curVal)
		{
		
			GUI.skin = GUISkins.instance().defaultSmallSkin;
			GUIContent g = new GUIContent(label_);
			int height = (int)GUI.skin.label.CalcSize(g).y;
			Debug.Log("height: "+height);
			int minHeight =  3*height;
			if(pos.height < minHeight)
			{
				pos.height = minHeight;
			}
			
			GUI.Box(pos, label_);
			pos.height = 0.33f*pos.height;
			pos.y+=pos.height;
			
			GUI.Label(pos, string.Format("{0:F2}", curVal));
			pos.y+=pos.height;
			return GUI.HorizontalSlider(pos, curVal, minVal, maxVal);
		}
	
		/// <summary>
		/// Same layout with the medium skin. actualPos receives the rectangle after the height is
		/// raised, so the caller learns the space really used.
		/// </summary>
		public static float LabeledSlider(Rect pos, string label_, float minVal, float maxVal, float curVal, ref Rect actualPos)
		{
		
			GUI.skin = GUISkins.instance().defaultMediumSkin;
			GUIContent g = new GUIContent(label_);
			int height = (int)GUI.skin.label.CalcSize(g).y;
			int minHeight =  3*height;
			if(pos.height < minHeight)
			{
				pos.height = minHeight;
			}
			actualPos = pos;
			
			GUI.Box(pos, label_);
			pos.height = 0.33f*pos.height;
			pos.y+=pos.height;
			
			GUI.Label(pos, string.Format("{0:F2}", curVal));
			pos.y+=pos.height;
			return GUI.HorizontalSlider(pos, curVal, minVal, maxVal);
		}
	
		/// <summary>
		/// The slider works in floats, so the result is rounded to the nearest whole number, and
		/// {0:F0} prints curVal without decimals.
		/// </summary>
		public static int LabeledIntSlider(int x, int y, string label_, int minVal, int maxVal, int curVal)
		{
			GUI.skin = GUISkins.instance().defaultMediumSkin;
			Rect rect = new Rect(x, y, sliderWidth, sliderHeight);
			GUI.Box(rect, label_);
			Rect vVal = new Rect(x, y + 50, sliderWidth -20, 30);
			GUI.Label(vVal, string.Format("{0:F0}", curVal));
	      	Rect slideR = new Rect(x + 10, y + 40, sliderWidth -20, 20);
			return Mathf.RoundToInt(GUI.HorizontalSlider(slideR, curVal, minVal, maxVal));
		}

		/// <summary>
		/// The box is 60 pixels plus 35 per grid row, so 4 items at 4 per line give one row and a
		/// 95-pixel box. The grid starts 50 pixels down, below the label showing the current
		/// choice.
		/// </summary>
		public static int selectionGrid(int x, int y, int width, string label_, string[] args, int selected, int itemsPerLine_)
		{
			// args must hold at least one item, because args[selected] is read below.
			if(selected>=args.Length)
			{
				selected = 0;				
			}				
			int additional = 0;
			if(args.Length > itemsPerLine_)
			{
				// One row per started line: 7 or 8 items, 3 per line, give 3 rows.
				additional = (args.Length + itemsPerLine_ - 1) / itemsPerLine_;
			}
			else
			{
				additional = 1;
			}
			int height = 60 + 35*additional;
			GUI.skin = GUISkins.instance().defaultMediumSkin;
			Rect rect = new Rect(x, y, width, height);
			GUI.Box(rect, label_);
			Rect vVal = new Rect(x, y + 20, width -20, 30);
			GUI.Label(vVal, args[selected]);
	      	Rect grid = new Rect(x+10, y+50, width-20, 35*additional);
			return GUI.SelectionGrid(grid, selected, args, itemsPerLine_);
		}

		/// <summary>
		/// The grid starts 30 pixels down and is 35 pixels shorter, so it ends 5 pixels above the
		/// box's bottom edge.
		/// </summary>
		public static int selectionGrid(Rect pos, string label_, string[] args, int selected, int itemsPerLine_)
		{
			if(selected>args.Length)
			{
				selected = 0;				
			}				
			int additional = 0;
			if(args.Length > itemsPerLine_)
			{
				additional = (args.Length/itemsPerLine_ + args.Length%itemsPerLine_);
			}
			else
			{
				additional = 1;
			}
		
			GUI.skin = GUISkins.instance().defaultMediumSkin;			
			GUI.Box(pos, label_);
		
	      	pos.height -= 35;
	      	pos.y+=30;
			return GUI.SelectionGrid(pos, selected, args, itemsPerLine_);
		}

		/// <summary>
		/// The grid starts 20 pixels down and keeps the box's bottom edge, and the box itself is
		/// drawn in the given style.
		/// </summary>
		public static int selectionGrid(Rect pos, string label_, string[] args, int selected, int itemsPerLine_, GUIStyle style)
		{
			if(selected>args.Length)
			{
				selected = 0;				
			}				
			int additional = 0;
			if(args.Length > itemsPerLine_)
			{
				additional = (args.Length/itemsPerLine_ + args.Length%itemsPerLine_);
			}
			else
			{
				additional = 1;
			}
		
			GUI.skin = GUISkins.instance().defaultMediumSkin;			
			GUI.Box(pos, label_, style);
		
	      	pos.height -= 20;
	      	pos.y+=20;
			return GUI.SelectionGrid(pos, selected, args, itemsPerLine_);
		}
		
		
		
		/// <summary>
		/// The bar is centred on (x, y), and the fill width scales with progress_ in 0..1, so 0.5
		/// gives 256 pixels. The right-hand number is the percent truncated, so 0.999 shows 99.
		/// </summary>
		public static void ProgressBar(int x, int y, float progress_)
		{
			Rect r = new Rect(x-progressBarWidth/2, y-progressBarHeight/2, progressBarWidth, progressBarHeight);
			GUI.DrawTexture(r, progressBackground);
			
			Rect g = new Rect(x-progressBarWidth/2+5,y-progressBarHeight/2+5, progressBarWidth*progress_, progressBarHeight-5);
			GUI.DrawTexture(g, progressForeground);
			GUI.skin = GUISkins.instance().defaultMediumSkin;
			Rect label = new Rect(x+progressBarWidth/2-36, y-progressBarHeight/2+20, 30, 30);
			GUI.Label(label, ""+(int)(progress_*100));
		}
		
		/// <summary>
		/// The foreground is drawn at full bar size inside a group only progress times as wide. The
		/// group clips the texture, so it is cut off rather than squeezed.
		/// </summary>
		public static void ProgressBarCrop(int x, int y, float progress) 
		{
		    Rect r = new Rect(x-progressBarWidth/2, y-progressBarHeight/2, progressBarWidth, progressBarHeight);
			GUI.DrawTexture(r, pBack, ScaleMode.ScaleAndCrop);
			
			Rect g = r; 
			g.width = progress*progressBarWidth;
			GUI.BeginGroup(g); 
		    Rect s = new Rect(0, 0, r.width, r.height); 
		    GUI.DrawTexture(s, pFore);
		    GUI.EndGroup();
			
			GUI.skin = GUISkins.instance().defaultMediumSkin;
		}
		
		/// <summary>
		/// Reveals progress times the width of the green or blue fill, so 0.25 on a 400-pixel bar
		/// shows its left 100 pixels.
		/// </summary>
		public static void SongProgressBar(Rect pos, float progress, bool isBlue)
		{
			GUI.DrawTexture(pos, songProgressBack, ScaleMode.StretchToFill);
			
			Rect g = pos;
			g.width = progress*pos.width;
			GUI.BeginGroup(g);
			
			Texture2D progressTex = isBlue ? songProgressBlue : songProgressGreen;
			
			Rect s = new Rect(0,0,pos.width,pos.height);
			GUI.DrawTexture(s, progressTex);
			GUI.EndGroup();
		}
	
		public static void MultiProgressBar(Rect pos, int steps)
		{
			GUI.DrawTexture(pos, multiProgressBack, ScaleMode.StretchToFill);
			// The fill starts at 22.13% of the width and grows 11.19% per step. URGameMode passes
			// its points factor of 1 to 5, so 1 shows about 33.3% and 5 about 78.1%.
			float percentOfBar = 0.2213f;
			float increment = 0.1119f; //imprecise but okay
			percentOfBar += steps*increment;
			Rect r = pos;
			r.width = percentOfBar*pos.width;

		   GUI.BeginGroup(r);
    	   Rect child = new Rect(0, 0, pos.width, pos.height); 
    	   GUI.DrawTexture(child, multiProgressFront);
    	   GUI.EndGroup();
		}
	
		/// <summary>
		/// The label shows ON or OFF for the incoming state, and paramName is the toggle's own
		/// caption.
		/// </summary>
		public static bool FramedToggle(int x, int y, bool selected, string label, string paramName)
		{
		
			GUI.skin = GUISkins.instance().defaultMediumSkin;
			Rect rect = new Rect(x, y, sliderWidth, sliderHeight);
			GUI.Box(rect, label);
			Rect vVal = new Rect(x, y + 50, sliderWidth -20, 30);
			GUI.Label(vVal, selected ? "ON" : "OFF");
	      	Rect slideR = new Rect(x + 10, y + 40, sliderWidth -20, 20);
			return GUI.Toggle(slideR, selected, paramName);
		}
}
