/// <summary>
/// Marks the public fields that the localization loader fills from same-named XML attributes;
/// PhraseInfo is the phrase record that the loader stores.
/// </summary>
public class ParseAttribute : System.Xml.Serialization.XmlElementAttribute
{
	
}

public class PhraseInfo : Localization.BasePhraseInfo{

}
