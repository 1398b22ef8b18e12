using System;
using System.Collections.Generic;
using System.Reflection;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.text;

public static class FontManager
{
	public class FontInfo
	{
		public string name;

		public TextFormat textFormat;

		public FontInfo(string name, TextFormat textFormat)
		{
			this.name = name;
			this.textFormat = textFormat;
		}
	}

	private static Dictionary<string, FontManager.FontInfo> _fontsByName;
    private static string _path;

    public static void LoadFile(string path, string family)
    {
        FontManager.LoadFile(path + string.Format("Shared_Font_{0}.swf", family));
    }

    public static void LoadFile(string path) {
        if (FontManager._path != path)
        {
            FontManager._fontsByName = new Dictionary<string, FontManager.FontInfo>();
            if (!string.IsNullOrEmpty(FontManager._path))
            {
                MovieClipPlayer.unloadSwf(FontManager._path);
            }
            MovieClipPlayer.preloadSWF(path);
            MovieClip mc = new MovieClip(path, "FontExtern");
            for (int i = 0; i < mc.numChildren; i++)
            {
                string name = mc.getChildAt(i).name;
                if (!string.IsNullOrEmpty(name))
                {
                    TextField textField = mc.getChildAt(i) as TextField;
                	if (textField != null)
                    {
                        FontManager._AddFont(new FontManager.FontInfo(name, textField.textFormat));
                    }
                }
            }
            FontManager._path = path;
        }
    }

    public static void Set(TextField label, string key, uint size)
    {
        string key2 = Localization.Get("FontFamily") + "_" + size;
    	FontManager.FontInfo fontInfo;
        if (FontManager._fontsByName.TryGetValue(key2, out fontInfo))
        {
            TextFormat textFormat = FontManager._Clone<TextFormat>(fontInfo.textFormat);
            textFormat.align = label.textFormat.align;
            textFormat.color = label.textFormat.color;
            label.textFormat = textFormat;
        }
        label.text = Localization.Get(key);
    }

    private static T _Clone<T>(T obj) where T : new() {
    	T t = Activator.CreateInstance<T>();
        FieldInfo[] fields = obj.GetType().GetFields();
        for (int i = 0; i < fields.Length; i++)
        {
            fields[i].SetValue(t, fields[i].GetValue(obj));
        }
        return t;
    }

    private static void _AddFont(FontManager.FontInfo fi) {
        FontManager._fontsByName.Add(fi.name, fi);
    }
}
