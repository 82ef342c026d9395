/*
 * Builds PCL escape sequences as strings. Fixed settings are constants, and the static methods put
 * a caller-supplied number between a fixed prefix and a final uppercase letter that closes the
 * sequence. Results are meant to be concatenated in front of printable data, as in the class
 * example.
 */
namespace Garrevik.Handy.Print {
/// <summary>
/// Класс, содержащий команды языка PCL для управления виртуальным принтером.
/// Для задания отдельных параметров работы принтера предлагается использовать 
/// специализированные методы, а не возвращаемые ими константы.
/// Пример использования:<br/>
/// <pre><code>
/// string myCommand = PclCommands.SET_A4 + PclCommands.SET_PORTRAIT +
///    PclCommands.Cursor( "0", "0" ) + "<myData>";
/// </code></pre>
/// </summary>
/// 
public class PclCommands {

	/// <summary>
	/// The escape character 0x1B that starts every PCL command.
	/// </summary>
	private const string ESC = "\u001B";

	/// <summary>Физическая ширина страницы A4.</summary>
	public const int A4_PORTRAIT_PHYSICAL_WIDTH = 2480;

	/// <summary>Физическая высота страницы A4.</summary>
	public const int A4_PORTRAIT_PHYSICAL_HEIGHT = 3507;

	/// <summary>Логическая ширина страницы A4.</summary>
	public const int A4_PORTRAIT_LOGICAL_WIDTH = 2338;

	/// <summary>Логическая высота страницы A4.</summary>
	public const int A4_PORTRAIT_LOGICAL_HEIGHT = 3198;


	/// <summary>PCL-код универсального выхода из языка (UEL).</summary>
	public const string UEL = ESC + "%-12345X";

	/// <summary>PCL-код сброса всех установок.</summary>
	public const string RESET = ESC + "E";

	/// <summary>PCL-код переключения на режим PCL.</summary>
	public const string PCL = ESC + "%0A";

	/// <summary>PCL-код переключения на режим HPGL.</summary>
	public const string HPGL = ESC + "%0B";

	/// <summary>PCL-код установки формата бумаги - A4.</summary>
	public const string SET_A4 = ESC + "&l26A";

	/// <summary>PCL-код установки Portrait - книжная ориентация.</summary>
	public const string SET_PORTRAIT = ESC + "&l0O";

	/// <summary>PCL-код установки Landscape - альбомная ориентация.</summary>
	public const string SET_LANDSCAPE = ESC + "&l1O";

	/// <summary>PCL-код очистки установленных горизонтальных границ печати.</summary>
	public const string CLEAR_HMARGINS = ESC + "9";
	/// <summary>
	/// Prefix of the unit-of-measure command; Unit adds the value and the closing D, so Unit("300")
	/// gives ESC&amp;u300D.
	/// </summary>
	public const string SET_UNIT_ = ESC + "&u";

	/// <summary>PCL-код выбора моноширинного шрифта.</summary>
	public const string SET_FIXED = ESC + "(s0P";

	/// <summary>PCL-код выбора пропорционального шрифта.</summary>
	public const string SET_PROPORTIONAL = ESC + "(s1P";

	/// <summary>Код выбора обычного шрифта.</summary>
	public const string SET_UPRIGHT = ESC + "(s0S";

	/// <summary>Код выбора курсивного шрифта.</summary>
	public const string SET_ITALIC = ESC + "(s1S";
	/// <summary>
	/// Prefix that SymbolSet joins with a set code; SymbolSet(SYMBOLSET_CYR) gives ESC(3R, already
	/// complete because the code ends in a capital letter.
	/// </summary>
	public const string SET_SYMBOLSET_ = ESC + "(";

	/// <summary>Код набора символов - русские буквы.</summary>
	public const string SYMBOLSET_CYR = "3R";
	/// <summary>
	/// The four prefixes here share the same text ESC(s; Pitch, Height, Weight and Typeface write
	/// that text inline and tell the parameters apart only by their closing letter H, V, B or T.
	/// </summary>
	public const string SET_PITCH_ = ESC + "(s";
	public const string SET_HEIGHT_ = ESC + "(s";
	public const string SET_WEIGHT_ = ESC + "(s";
	public const string SET_TYPEFACE_ = ESC + "(s";

	/// <summary>Код задания шрифта Courier.</summary>
	public const string TYPEFACE_COURIER = "4099";

	/// <summary>Код задания шрифта Times New Roman.</summary>
	public const string TYPEFACE_TIMES = "4101";

	/// <summary>Код задания шрифта Univers.</summary>
	public const string TYPEFACE_UNIVERSE = "4148";

	/// <summary>Код задания шрифта Arial.</summary>
	public const string TYPEFACE_ARIAL = "16602";
	/// <summary>
	/// Prefix of the cursor position command, used by Cursor.
	/// </summary>
	public const string SET_CURSOR_ = ESC + "*p";

	/// <summary>
	/// Генерирует код установки единицы измерения.
	/// </summary>
	/// <param name="u">Значение единицы измерения.</param>
	/// <returns>PCL-код.</returns>
	public static string Unit (string u)
	{
	    // The value is inserted unchecked; a null string concatenates as empty, giving ESC&uD.
	    return SET_UNIT_ + u + "D";
    }

    /// <summary>
    /// Генерирует код установки набора символов.
    /// </summary>
    /// <param name="setId">Код набора символов.</param>
    /// <returns>PCL-код.</returns>
    public static string SymbolSet (string setId)
{
    return SET_SYMBOLSET_ + setId;
}

    /// <summary>
    /// Генерирует код задания плотности печати (ширины символа).
    /// </summary>
    /// <param name="p">Плотность печати (число).</param>
    /// <returns>PCL-код.</returns>
    public static string Pitch (string p)
{
    // Pitch("10") gives ESC(s10H; each method returns a separate complete sequence, so several
    // settings mean several calls concatenated.
    return ESC + "(s" + p + "H";
    }

    /// <summary>
    /// Генерирует код задания высоты символа.
    /// </summary>
    /// <param name="h">Число, задающее высоту.</param>
    /// <returns>PCL-код.</returns>
    public static string Height (string h)
{
    return ESC + "(s" + h + "V";
    }

    /// <summary>
    /// Генерирует код задания жирности шрифта.
    /// </summary>
    /// <param name="w">Число, задающее жирность.</param>
    /// <returns>PCL-код.</returns>
    public static string Weight (string w)
{
    return ESC + "(s" + w + "B";
    }

    /// <summary>
    /// Генерирует код задания типа шрифта.
    /// </summary>
    /// <param name="t">Код типа шрифта.</param>
    /// <returns>PCL-код.</returns>
    public static string Typeface (string t)
{
    // Meant for the TYPEFACE_ constants: Typeface(TYPEFACE_COURIER) gives ESC(s4099T.
    return ESC + "(s" + t + "T";
    }

    /// <summary>
    /// Генерирует код задания положения указателя текущей печати.
    /// </summary>
    /// <param name="x">Новое значение координаты X.</param>
    /// <param name="y">Новое значение координаты Y.</param>
    /// <returns>PCL-код.</returns>
    public static string Cursor (string x, string y)
{
// x and y go in as given, so Cursor("0", "0") yields ESC*p0x0Y; the lowercase x keeps the sequence
// open for the Y value that closes it.
return SET_CURSOR_ + x + "x" + y + "Y";
}
}
}
