/*
 * Keeps a static list of languages read from XML text assets under Resources and answers phrase
 * lookups against the active language. Loading treats each child of a document's root as a
 * language node, fills that language's public fields marked with ParseAttribute from same-named
 * attributes by reflection, then collects key elements at any depth into the language's
 * id-to-phrase dictionary. Lookup tries the language itself, then its alt language, then the
 * language flagged basic unless the language is strict or basic itself. SetActiveLanguage only
 * searches languages already loaded, and every returned phrase passes through string.Format.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml;
using UnityEngine;

/// <summary>
/// Localization in XML.
/// 
/// Example of xml file:
/// 
/// <EN>
///		<key id="NEW_PLAYER" phrase="New Player"/>
///	</EN>
/// <RU>
///		<key id="NEW_PLAYER" phrase="@id"/>
/// 	<key id="@id" phrase="Новый игрок"/>
///		
///		<Article id="Warning" description="Warning"/>
/// 	<key id="WARN_1" phrase="Some player want to take revenge for you"/>
/// 	<key id="WARN_2" phrase="Some player a player tries to hack your account"/>
/// 
/// 	<Articles>
/// 		<Article id="Wounds" description="Mission for wounds"/>
/// 		<Article id="Power" description="Power mission"/>
/// 		<Article id="Cash" description="Mission for cash"/>
/// 	</Articles>
///	</RU>
///	
///	For using in our code variable class  node - <RU/> or <EN/>  should be static or singleton.
///	Also there are node <key/>. This node contain phrase by which we searching phrases in this node.
///	If phrase attribute looks like that "@HaHa" it's mean that we should find val from attribute id with name "HaHa".
///	So node below will give us information about querying attribute "QUERY" from other key
///
///	<key id="QUERY" phrase="Here is phrase which depends on @other"/>
/// 
/// If you want that there are localizations that don't strictly then you should change node like that - <Language alt="RU"/>. 
/// You can request localization information with introducing "strict" values
/// </summary>
/// 
public static class Localization {

	public class BaseLanguageInfo {
		
		/// <summary>
		/// Other names the language answers to in lookups; parsed from a comma-separated attribute
		/// with each piece trimmed, e.g. alias="ru, rus" gives {"ru","rus"}.
		/// </summary>
		[Parse] public string[] alias;
		/// <summary>
		/// Name or alias of the language searched next when a key is missing here.
		/// </summary>
		[Parse] public string alt;
		/// <summary>
		/// When true, loading this language makes it the shared basic fallback; if several
		/// languages are flagged, the last one loaded wins.
		/// </summary>
		[Parse] public bool basic;
		/// <summary>
		/// When true, a missing key is never looked up in the basic language, though the alt
		/// language is still tried.
		/// </summary>
		[Parse] public bool strict;

		/// <summary>
		/// Taken from the XML tag name of the language node, not from an attribute.
		/// </summary>
		public string name;

		/// <summary>
		/// Becomes true once a node carrying any parsed attribute has been applied; a later node
		/// for the same language that also has attributes then throws.
		/// </summary>
		private bool _init = false;

		/// <summary>
		/// Phrases keyed by id, filled by _ConfigureKeys, where a repeated id throws.
		/// </summary>
		private Dictionary<string, PhraseInfo> _pairKeyPhrase = new Dictionary<string, PhraseInfo>();


		public void ItInit(){
			_init = true;
		} 

		public bool IsInit(){
			return _init;
		}
	
		public Dictionary<string, PhraseInfo> phrases{
			get { return _pairKeyPhrase; }
		}

	}


	public class BasePhraseInfo {
		[Parse]
		public string id;
		[Parse]
		public string phrase;
	}


	/// <summary>
	/// Language used by the Get and GetInfo overloads that take no language name; null until
	/// SetActiveLanguage finds a match.
	/// </summary>
	private static LanguageInfo _activeLocalization;
	/// <summary>
	/// Last loaded language with basic set; the shared fallback for languages that are not strict.
	/// </summary>
	private static LanguageInfo _basicLocalization;

	/// <summary>
	/// Compared against each child tag name after it is lowercased.
	/// </summary>
	private static string TAG_KEY_NAME = "key";
	private static char[] ARRAY_SEPARATE = new [] {','};

	/// <summary>
	/// Every loaded language in load order; name lookups take the first entry whose name or alias
	/// matches.
	/// </summary>
	private static List<LanguageInfo> _loc = new List<LanguageInfo>();

	/// <summary>
	/// Load all localization packages with id 'path' in Assetw/Resourses
	/// </summary>
	/// <param name="path">Path.</param>
	public static void LoadAll(string path){
		// LoadAll returns every asset under the path, so one Resources folder can hold several
		// language files.
		_Load(path, true);
	}

	/// <summary>
	/// Load single localization package with id 'path' in Assetw/Resourses
	/// </summary>
	/// <param name="path">Path.</param>
	public static void LoadSingle(string path){
		_Load(path, false);
	}	

	/// <summary>
	/// Gets a phrase with ID.
	/// </summary>
	/// <returns>The get.</returns>
	public static string Get(string id){ 
		// Reads the active language directly; with none set, every id gives an empty string.
		return _Get(_activeLocalization, id);
	}

	/// <summary>
	/// Gets a phrase with ID and formated string.
	/// </summary>
	/// <returns>The get.</returns>
	/// <param name="id">Identifier.</param>
	/// <param name="args">Arguments.</param>
	public static string Get(string id, object[] args){ 
		// The args fill the phrase's {0}, {1} placeholders; an id found nowhere along the fallback
		// chain gives an empty string.
		return _Get(_activeLocalization, id, args);
	}	

	public static string Get(string language, string id){ 
		LanguageInfo li = _GetLanguageInfo(language);
		return _Get(li, id);
	}

	public static PhraseInfo GetInfo(string id){
		return _GetPhraseInfo(_activeLocalization, id);
	}

	public static PhraseInfo GetInfo(string language, string id){
		return _GetPhraseInfo(_GetLanguageInfo(language), id);
	}	

	public static LanguageInfo GetLanguageInfo(){	
		return _activeLocalization;
	}

	public static LanguageInfo GetLanguageInfo(string languageName){	
		LanguageInfo li;
		_TryGetLanguageInfo(languageName, out li);
		return li;
	}

	public static bool ContainsLanguage(string name){
		LanguageInfo li;
		return _TryGetLanguageInfo(name, out li);
	}

	public static bool IsActiveLanguage(string name){
		if(_activeLocalization != null){
			// Matches the active language by its tag name or by any of its aliases.
			return _CheckLanguageInfo(name, _activeLocalization);
		}
		return false;
	}

	public static void SetActiveLanguage(string name){
		if( string.IsNullOrEmpty(name) )
			throw new ArgumentException("Localization.SetActiveLanguage : name is null or empty");

		LanguageInfo li;
		// An unknown name clears the active language instead of keeping the previous one.
		if( _TryGetLanguageInfo(name, out li) ){
			_activeLocalization = li;
		}else{
			_activeLocalization = null;
		}
	}

	public static void Unload(string languageName){
		LanguageInfo li;
		if(_TryGetLanguageInfo(languageName, out li)){
			// Removes only the first language whose name or alias matches.
			_loc.Remove(li);
		}
	}

	public static void UnloadAll(){
		_loc.Clear();
		_activeLocalization = _basicLocalization = null;
	}

	public static string basicLanguageName{
		get {
			return _basicLocalization != null ? _basicLocalization.name : null; 
		}
	}

	public static string activeLanguageName{
		get {
			return _activeLocalization != null ? _activeLocalization.name : null; 
		}
		set {
			SetActiveLanguage(value);
		}
	}

	#region PRIVATE

	/// <summary>
	/// Setting the tag names.
	/// </summary>
	public static void SetConfigure(string tagKeyName, char[] arraySeparate){
		// Affects only files loaded afterwards; the tag name is compared with lowercased XML tag
		// names.
		TAG_KEY_NAME = tagKeyName;
		ARRAY_SEPARATE = arraySeparate;
	}

	#region STATIC_METHODS

	private static void _Load(string path, bool includeAll){
		UnityEngine.Object[] li;
		if( includeAll ){
			li = Resources.LoadAll(path);
		}else{
			// A missing asset leaves a null entry, which fails the TextAsset check below and is
			// skipped.
			li = new UnityEngine.Object[] { Resources.Load(path) };
		}

	 	for( int i = 0; i < li.Length; i++ )
	   	{
	        if( li[i] is TextAsset )
	        {
				XmlDocument doc = new XmlDocument();
				try {
					doc.LoadXml( (li[i] as TextAsset).text );
				} catch (Exception) {
					// Logs the asset name and rethrows, so languages from files already processed
					// stay loaded and later files are not read.
					Debug.LogError( string.Format("Ups. Parsing xml localization file fails. Language: {0}", (li[i] as TextAsset).name) );
					throw;
				}

							
	            // The root element's own name is ignored; each of its children is one language
	            // node.
	            XmlNodeList nodes = doc.DocumentElement.ChildNodes;
				
	            for( int j = 0; j < nodes.Count; j++ ){
					_ConfigureLanguage(nodes[j]);
				}
	        }
		}
		
		Resources.UnloadUnusedAssets();
	}

	private static void _ConfigureLanguage(XmlNode node){
		// Comment nodes between language nodes are skipped.
		if(node == null || node is XmlComment) return;

		LanguageInfo li;

		// A language already loaded under this name or alias is extended, so one language's keys
		// can be split across several files.
		if(!_TryGetLanguageInfo(node.Name, out li)){
			li = new LanguageInfo();
			_loc.Add(li);
		}

		try {

			XmlAttribute attr;
			var isInit = false;
			li.name = li.name ?? node.Name;

			var fields = _GetXMLProperty(li);
			
			for (int i = 0; i < fields.Length; i++) {
				// Attribute names must equal the C# field names exactly, e.g. alias, alt, basic,
				// strict.
				attr = node.Attributes[fields[i].Name];

				if (attr != null) {
					// Attributes may be set only once per language across all files, while
					// key-only nodes may repeat freely.
					if (li.IsInit())
						throw new Exception("Probably you are trying to set the attributes for one localization in different files. Language: " + node.Name);
					isInit = true;

					// Example: basic="true" gives the bool true through the field's converter.
					_SetValueField(li, fields[i], attr.Value);
				}
			}

			_ConfigureKeys(node, li);

			if(li.basic){
				_basicLocalization = li;
			}

			// Only nodes that set attributes mark the language, so a key-only node loaded first
			// does not block attributes in a later file.
			if(isInit)
				li.ItInit();

		} catch (Exception) {
			Debug.LogError( string.Format("Ups. Parsing xml localization fails. Language: {0}", node.Name) );
			throw;
		}

	}

	private static string[] _GetPrepareString(string str){
		// Example: "ru, rus" becomes {"ru","rus"}; a value without the separator gives a
		// one-element array.
		string[] val = str.Split(ARRAY_SEPARATE);
		
		for (int i = 0; i < val.Length; i++) {
			val[i] = val[i].Trim();
		}

		return val;
	}

	/// <summary>
	/// Simple methos for get properties which have ParseAttribute attribute.
	/// </summary>
	private static FieldInfo[] _GetXMLProperty(object obj){
		List<FieldInfo> stf = new List<FieldInfo>();

		// GetFields returns public fields only, inherited ones included, so private state such as
		// _init is never filled from XML.
		FieldInfo[] field = obj.GetType().GetFields();

		for (int i = 0; i < field.Length; ++i) {
			var attrs = field[i].GetCustomAttributes(typeof(ParseAttribute),false);
			
			for (int j = 0; j < attrs.Length; j++) {
				if ( attrs[j] is ParseAttribute )
				{
					stf.Add( field[i] );
					break;
				}
			}    	
		}
		
		return stf.ToArray();
	}

	private static void _SetValueField(object obj, FieldInfo field, string value){
		if(field.FieldType.IsArray){// if it array setting array
			string[] strToFill = _GetPrepareString(value);
			Type typeElemArray = field.FieldType.GetElementType();
			// Each piece is converted by the element type's TypeConverter, giving one array
			// element per piece.
			var converter = TypeDescriptor.GetConverter(typeElemArray);
			
			if(converter != null){
				System.Collections.IList arr = Array.CreateInstance(typeElemArray, strToFill.Length) ;
				
				for (int i = 0; i < strToFill.Length; i++) {
					arr[i] = converter.ConvertFromString(strToFill[i]);
				}
				
				field.SetValue(obj, arr);
			}
		}else{					
			var converter = TypeDescriptor.GetConverter(field.FieldType);

			if(converter != null){
				// Non-array fields take the whole value, trimmed, so a phrase keeps its commas.
				field.SetValue(obj, converter.ConvertFromString( value.Trim() ));
			}
		}
	}

	private static void _ConfigureKeys(XmlNode node, LanguageInfo li){
		foreach (XmlNode childNode in node.ChildNodes)
		{
			// The XML tag is lowercased first, so <Key> and <key> both count as keys.
			if(childNode.Name.ToLower() == TAG_KEY_NAME){
				PhraseInfo pi = new PhraseInfo();

				var fields = _GetXMLProperty(pi);

				for (int i = 0; i < fields.Length; i++) {
					var attr = childNode.Attributes[fields[i].Name];
					
					if(attr != null){
						_SetValueField(pi, fields[i], attr.Value);
					}
				}

				// When the phrase attribute is missing or empty, the element's text is used, so
				// <key id="A">Hi</key> stores "Hi".
				if(string.IsNullOrEmpty(pi.phrase) )
					pi.phrase = childNode.InnerText;

				try {
					// Keys without an id are dropped; Dictionary.Add throws on a repeated id,
					// which is logged and rethrown.
					if(! string.IsNullOrEmpty(pi.id) )
						li.phrases.Add(pi.id, pi);
				} catch (Exception) {
					Debug.LogError( string.Format("Some problem with add ID. Possibly you dublicate ID in language pack, ID = '{0}'", pi != null ? pi.id : "NULL") );
					throw;
				}

			}else{
				// Other elements are searched recursively, so keys inside wrappers such as
				// Articles are still collected while the wrappers themselves store nothing.
				_ConfigureKeys(childNode, li);
			}
		}
	}


	private static bool _TryGetLanguageInfo(string name, out LanguageInfo li){
		for (int i = 0; i < _loc.Count; ++i) {
			if(_CheckLanguageInfo(name, _loc[i])){
				li = _loc[i];
				return true;
			}
		}

		li = null;
		return false;
	}

	private static LanguageInfo _GetLanguageInfo(string name){	
		LanguageInfo li;
		_TryGetLanguageInfo(name, out li);
		return li;
	}

	private static bool _CheckLanguageInfo(string name, LanguageInfo li){
		// Names and aliases are compared case-sensitively.
		if(li.name == name) return true;
		
		if(li.alias != null){
			for (int i = 0; i < li.alias.Length; i++) {
				if( li.alias[i] == name ) return true;
			}
		}

		return false;
	}

	private static bool _TryGetOnlyNameLanguageInfo(string name, out LanguageInfo li){
	// WITH OUT ALIAS
		for (int i = 0; i < _loc.Count; ++i) {
			if(_loc[i].name == name){ 
				li = _loc[i];
				return true;
			}
		}

		li = null;
		return false;
	}

	private static string _Get(LanguageInfo loc, string id, object[] args){
		PhraseInfo pi = _GetPhraseInfo(loc, id);
		if (pi != null) {
			// Placeholders are filled from args; string.Format throws FormatException when a
			// placeholder index is beyond the args given.
			return string.Format(pi.phrase, args);
		}
		
		return String.Empty;
	}

	private static string _Get(LanguageInfo loc, string id){
		// A single empty argument lets a phrase with a {0} placeholder format to an empty value
		// there instead of throwing.
		return _Get(loc, id, new object[] {string.Empty});
	}

	private static PhraseInfo _GetPhraseInfo(LanguageInfo loc, string id, List<LanguageInfo> asked = null){
		if (loc == null) return null;
		PhraseInfo phraseInfo;
		// Example: RU with alt="UA" that lacks a key asks UA, and UA may in turn fall back to the
		// basic language.
		if( loc.phrases.TryGetValue(id, out phraseInfo) ){
			return phraseInfo;
		}else{
			LanguageInfo li;
			if (asked == null) asked = new List<LanguageInfo>();
			asked.Add(loc);
			                       
			if( !string.IsNullOrEmpty(loc.alt) && _TryGetLanguageInfo(loc.alt, out li) && !asked.Contains(li) ) {
				// Once the alt language is found its result is returned as is, so this language's
				// own basic fallback is not tried; an alt already asked on this lookup is skipped.
				return _GetPhraseInfo(li, id, asked);
			} 

			// Skipped for strict languages and for the basic language itself, which keeps the
			// basic language from recursing into itself.
			if( !loc.strict && _basicLocalization != null && !loc.basic ) {
				return _GetPhraseInfo(_basicLocalization, id, asked);
			} 
		}
		
		return null;
	}

	#endregion
	#endregion
}
