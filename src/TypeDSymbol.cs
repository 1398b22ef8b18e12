/// <summary>
/// 数式の記号
/// </summary>
public enum TypeDSymbol {
    NUMBER,     // 0
    DOT,        // .
    CHAR,       // r
    PLUS,       // +
    MINUS,      // -
    MUL,        // *
    DIV,        // /
    UP,         // ^
    DOWN,       // v
    END_UD,
    FRACTION_S, // 分数の始め
    FRACTION_E, // 分数の終わり
    FRACTION_C, // 分数の区切り
    EMBED,      // 別の数式を埋め込む
    X,          // x
}
