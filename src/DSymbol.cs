/*
 * Holds one symbol entry: a TypeDSymbol kind, its text, optional clips, a wrap flag and a font
 * index. The constructors fill subsets of these, and Clone returns a shallow copy.
 */
using pumpkin.display;

public class DSymbol {
	public TypeDSymbol type;
	public string symbol;
	public MovieClip mc;
	public MovieClip mcEmbed;

	public bool isWrap;

	public int font;

	public DSymbol(TypeDSymbol type) {
		this.type = type;
		this.symbol = string.Empty;;
	}

	public DSymbol(TypeDSymbol type, string symbol) {
		this.type = type;
		this.symbol = symbol;
	}

	public DSymbol(TypeDSymbol type, int font, string symbol) {
		this.type = type;
		this.symbol = symbol;
		this.font = font;
	}

	public DSymbol Clone() {
		return this.MemberwiseClone() as DSymbol;
	}
}
