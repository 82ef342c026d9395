/*
 * Defines input checks set up by rule strings: ValidatorFactory maps a type name to a validator,
 * IsValid accepts or rejects text, and Format normalises it. NumberValidator reads its total
 * length after ';' and its fraction digits after '.'. TextValidator reads a maximum length with an
 * optional set of forbidden characters, or allowed ones after '!'. DateValidator takes the
 * separator used between day, month and year.
 */
using System;

namespace Garrevik.Handy.Text
{
    public abstract class Validator
    {
        public abstract bool IsValid(String str);
        public abstract String Format(String str);
    }

    public class DateValidator : Validator
    {
        /// <summary>
        /// A DateTimeFormatInfo made with new is culture-independent; only its short date pattern
        /// changes.
        /// </summary>
        private System.Globalization.DateTimeFormatInfo dtfi = new System.Globalization.DateTimeFormatInfo();

        public DateValidator(String formaterRule)
        {
            // For the separator "." the pattern becomes "dd.MM.yyyy"; the standard format "d" then
            // parses with it, so input needs a two-digit day and month and a four-digit year.
            dtfi.ShortDatePattern = "dd" + formaterRule + "MM" + formaterRule + "yyyy";
        }

        public override bool IsValid(String value)
        {
            try
            {
                // Any parse failure, null included, is logged and reported as invalid.
                DateTime.ParseExact(value, "d", dtfi);
            }
            catch
            {
                Garrevik.Handy.Util.Logger.Info("Incorrest date:" + value);
                return false;
            }
            return true;
        }

        public override String Format(String str)
        {
            // Dates are returned unchanged.
            return str;
        }
    }

    public class NumberValidator : Validator
    {
        private String formaterRule;
        /// <summary>
        /// length is the total number of characters, lengthIntegerPart the digits before the point
        /// and lengthFloatPart the digits after it, all taken from FormaterRule.
        /// </summary>
        private int length = 0, lengthIntegerPart = 0, lengthFloatPart = 0;

        public String FormaterRule
        {
            get
            {
                return formaterRule;
            }
            set
            {
                // Setting the rule recomputes all three lengths; a bad rule throws
                // InvalidFormaterRuleException.
                formaterRule = value;
                length = GetLength(formaterRule);
                lengthIntegerPart = GetLengthIntegerPart(formaterRule);
                lengthFloatPart = GetLengthFloatPart(formaterRule);
            }
        }

        public NumberValidator(String formaterRule) : base()
        {
            FormaterRule = formaterRule;
        }

        public override bool IsValid(String str)
        {
            // Empty input counts as valid.
            if (str.Length == 0)
            {
                return true;
            }

            int index = str.IndexOf('.');
            // More than one point is rejected, because the first and last positions differ.
            if (index != str.LastIndexOf('.'))
            {
                return false;
            }

            if (lengthFloatPart > 0)
            {
                // With length 12 and an integer part of 9, "12345678901.5" is 13 long with its
                // point at 11, so it fails.
                if ((str.Length > length) && (index != -1) && (index > lengthIntegerPart))
                {
                    return false;
                }

                for (int i = 0; i < str.Length; i++)
                {
                    if ((str[i] != '.') && (!Char.IsDigit(str[i])))
                    {
                        return false;
                    }
                }

                // Without a point the digits may not exceed the integer part: "1234567890" fails
                // when that part is 9.
                if ((index == -1) && (lengthIntegerPart - str.Length < 0))
                {
                    return false;
                }
            }
            else
            {
                // With no fraction digits only digits count, so a point fails the digit test
                // below.
                if (str.Length > length)
                {
                    return false;
                }

                for (int i = 0; i < str.Length; i++)
                {
                    if (!Char.IsDigit(str[i])) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Pads or trims the text to exactly lengthFloatPart fraction digits, and returns null when
        /// the result is longer than length.
        /// </summary>
        public override String Format(String str)
        {
            int index = str.IndexOf('.');
            if (index == -1)
            {
                // With 2 fraction digits, "7" becomes "7.00".
                if (lengthFloatPart > 0)
                {
                    str += ".";
                }
                for (int i = 0; i < lengthFloatPart; i++)
                {
                    str += "0";
                }
                if (str.Length > length)
                {
                    return null;
                }
            }
            else
            {
                // j is the number of fraction digits missing: with 2, "5.1" gives j=1 and becomes
                // "5.10", while "5.123" gives j=-1 and is cut to "5.12".
                int j = lengthFloatPart - (str.Length - index - 1);
                for (int i = 0; i < j; i++)
                {
                    str += "0";
                }
                if (j < 0)
                {
                    str = str.Substring(0, str.Length + j);
                }
                if (str.Length > length)
                {
                    return null;
                }
            }
            return str;
        }

        /// <summary>
        /// The total length is the number after the first ';'; a rule with no ';', or one that
        /// starts with it, throws. "9.2d;12" gives 12.
        /// </summary>
        private static int GetLength(String formaterRule)
        {
            if ((formaterRule == null) || (formaterRule.Length == 0))
            {
                throw new InvalidFormaterRuleException("NumberValidator.GetLength: Не указаны правила форматирования!");
            }

            int index = formaterRule.IndexOf(";");
            if ((index == 0) || (index == -1))
            {
                throw new InvalidFormaterRuleException("NumberValidator.GetLength: Ошибка в указании длины поля!");
            }
            try
            {
                return Convert.ToInt32(formaterRule.Substring(index + 1));
            }
            catch (Exception e)
            {
                throw new InvalidFormaterRuleException("TextValidator.GetLength: Ошибка в указании длины поля!", e);
            }
        }

        /// <summary>
        /// The integer part is the total less the fraction and one place for the point: 12 - 2 - 1
        /// = 9.
        /// </summary>
        private static int GetLengthIntegerPart(String formaterRule)
        {
            try
            {
                int length = GetLength(formaterRule);
                int lengthFloatPart = GetLengthFloatPart(formaterRule);
                if (lengthFloatPart == 0)
                {
                    return length;
                }
                return length - lengthFloatPart - 1;
            }
            catch (Exception e)
            {
                throw new InvalidFormaterRuleException("TextValidator.GetLenngthIntegerPart: Ошибка в указании длины поля!", e);
            }
        }

        /// <summary>
        /// Fraction digits are read from just after '.' up to, but not including, the character
        /// before ';'. In "9.2d;12" the '.' is at 1 and the ';' at 4, so Substring(2, 1) gives "2".
        /// A rule with no '.' has no fraction part.
        /// </summary>
        private static int GetLengthFloatPart(String formaterRule)
        {
            if ((formaterRule == null) || (formaterRule.Length == 0))
            {
                throw new InvalidFormaterRuleException("NumberValidator.GetLengthFloatPart: Не указаны правила форматирования!");
            }

            int index = formaterRule.IndexOf(".");
            int indexLength = formaterRule.IndexOf(";");
            if (index == -1)
            {
                return 0;
            }
            try
            {
                return Convert.ToInt32(formaterRule.Substring(index + 1, indexLength - (index + 2)));
            }
            catch (Exception e)
            {
                throw new InvalidFormaterRuleException("TextValidator.GetLengthFloatPart: Ошибка в указании длины поля!", e);
            }
        }
    }

    public class TextValidator : Validator
    {
        private int length;
        private String pattern;
        private bool inverse;

        private bool isfixed = false;

        public TextValidator(String formaterRule) : base() 
        {
            Init(formaterRule);
        }

        public void setFixed(bool isFixed)
        {
            this.isfixed = isFixed;
        }

        public override bool IsValid(String str)
        {
            // Text longer than length fails before any character checks; with no pattern, any text
            // within length passes.
            if (str.Length > length)
            {
                return false;
            }
            if ((pattern == null) || (pattern.Length == 0))
            {
                return true;
            }

            // With '!', each character must appear in pattern: "3;!0123456789" accepts "123" and
            // rejects "12a".
            if (inverse)
            {
                for (int i = 0; i < str.Length; i++)
                {
                    if (pattern.IndexOf(str[i]) == -1)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Otherwise pattern lists forbidden characters: "10;<>" rejects any text that
                // holds '<' or '>'.
                if (str.IndexOfAny(pattern.ToCharArray()) != -1)
                {
                    return false;
                }
            }

            return true;
        }

        public override String Format(String str)
        {
            return str;
        }

        /// <summary>
        /// A bare "N" sets only the length, "N;chars" forbids chars and "N;!chars" allows only
        /// chars; a non-numeric length makes Convert.ToInt32 throw.
        /// </summary>
        private void Init(String formaterRule) 
        {
            if ((formaterRule == null) || (formaterRule.Length == 0))
            {
                throw new InvalidFormaterRuleException("TextValidator.GetLength: Не указаны правила форматирования!");
            }

            int index = formaterRule.IndexOf(";");
            if (index == 0)
            {
                throw new InvalidFormaterRuleException("TextValidator.GetLength: Ошибка в указании длины поля!");
            }

            if (index == -1)
            {
                length = Convert.ToInt32(formaterRule);
                return;
            }
            length = Convert.ToInt32(formaterRule.Substring(0, index));
            if (formaterRule[index + 1] == '!')
            {
                inverse = true;
                pattern = formaterRule.Substring(index + 2);
                return;
            }
            pattern = formaterRule.Substring(index + 1);
        }
    }

    public class InvalidFormaterRuleException : Exception
    {
        public InvalidFormaterRuleException() : base() { }

        public InvalidFormaterRuleException(string message) : base(message) { }

        public InvalidFormaterRuleException(string message, Exception inner) : base(message, inner) { }
    }

    public class ValidatorFactory
    {
        public static Validator GetValidator(String name, String rule)
        {
            // Names match in any case through ToUpper. LIST has no validator and gives null, and
            // unknown names throw ArgumentException.
            name = name.ToUpper();
            if (name.Equals("TEXT"))
            {
                return new TextValidator(rule);
            }
            if (name.Equals("NUMBER"))
            {
                return new NumberValidator(rule);
            }
            if (name.Equals("DATE"))
            {
                return new DateValidator(rule);
            }
            if (name.Equals("FIXED-TEXT"))
            {
                TextValidator validator = new TextValidator(rule);
                // FIXED-TEXT reads the same rule as TEXT and only sets the fixed flag.
                validator.setFixed(true);
                return validator;
            }
            if (name.Equals("LIST"))
            {
                return null;
            }
            throw new ArgumentException("Validator with name " + name + " not found.");
        }

    }
}
