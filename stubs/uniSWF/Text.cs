// Stand-in for the uniSWF renderer's text (namespace pumpkin.text): a TextField is measured from its
// text and its format's size (a character is 0.6 of the size wide, a line 1.2 of it high).
using System;
using System.Linq;
using pumpkin.display;
using UnityEngine;

namespace pumpkin.text
{
	public class TextFormat
	{
		public string font = "_sans";
		public float size = 12f;
		public Color color = Color.black;
		public string align = "left";

		public TextFormat()
		{
		}
	}

	public class GlyphInfo
	{
		public float charWidth;
	}

	public class TextField : DisplayObject
	{
		float? _boxWidth;

		public string text = string.Empty;
		public TextFormat textFormat = new TextFormat();

		public GlyphInfo getGlyph(char c)
		{
			return new GlyphInfo { charWidth = textFormat.size * 0.6f };
		}

		internal override Rect? LocalBounds()
		{
			string[] lines = (text ?? string.Empty).Split('\n');
			float measured = lines.Max(l => l.Length) * textFormat.size * 0.6f;
			return new Rect(0, 0, _boxWidth ?? measured, lines.Length * textFormat.size * 1.2f);
		}

		public override float width
		{
			get { return LocalBounds().Value.width * scaleX; }
			set { _boxWidth = value / scaleX; }
		}

		public TextField clone()
		{
			TextField copy = (TextField)MemberwiseClone();
			copy.parent = null;
			return copy;
		}
	}
}
