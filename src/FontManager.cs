/*
 * Keeps a table of text formats read from a font SWF and applies them to labels whose text is
 * localized. LoadFile preloads the SWF, creates its FontExtern clip and stores the format of each
 * named text field under that name. A second call with the same path does nothing, and a new path
 * unloads the old file first. Set looks up the format keyed by the localized FontFamily value and
 * the size, and needs LoadFile to have created the table.
 */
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

	private static Dictionary<string, FontInfo> _fontsByName;
    private static string _path;

    public static void LoadFile(string path, string family)
    {
        // Builds the file name Shared_Font_<family>.swf and appends it to path.
        LoadFile(path + string.Format("Shared_Font_{0}.swf", family));
    }

    public static void LoadFile(string path) {
        if (_path != path)
        {
            // The table is replaced before loading, so formats from the previous file are dropped;
            // duplicate child names make Add throw.
            _fontsByName = new Dictionary<string, FontInfo>();
            if (!string.IsNullOrEmpty(_path))
            {
                MovieClipPlayer.unloadSwf(_path);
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
                        _AddFont(new FontInfo(name, textField.textFormat));
                    }
                }
            }
            _path = path;
        }
    }

    public static void Set(TextField label, string key, uint size)
    {
        string fontKey = Localization.Get("FontFamily") + "_" + size;
    	FontInfo fontInfo;
        // The key is the localized family, an underscore and the size; when no entry matches, the
        // label keeps its format and only its text is set.
        if (_fontsByName.TryGetValue(fontKey, out fontInfo))
        {
            // The stored format is copied before align and color are taken from the label, so the
            // shared entry stays unchanged.
            TextFormat textFormat = _Clone<TextFormat>(fontInfo.textFormat);
            textFormat.align = label.textFormat.align;
            textFormat.color = label.textFormat.color;
            label.textFormat = textFormat;
        }
        label.text = Localization.Get(key);
    }

    /// <summary>
    /// Shallow copy of public fields through reflection; properties are not copied, and referenced
    /// objects are shared.
    /// </summary>
    private static T _Clone<T>(T obj) where T : new() {
    	T t = new T();
        FieldInfo[] fields = obj.GetType().GetFields();
        for (int i = 0; i < fields.Length; i++)
        {
            fields[i].SetValue(t, fields[i].GetValue(obj));
        }
        return t;
    }

    private static void _AddFont(FontInfo fi) {
        _fontsByName.Add(fi.name, fi);
    }
}
