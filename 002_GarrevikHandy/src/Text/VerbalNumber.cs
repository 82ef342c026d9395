/*
 * Spells an integer held in a BigInteger out in Russian words and works out which grammatical case
 * the noun after it must take. Both constructors build the masculine and feminine spellings at
 * once by calling toVerbalNumber twice and cache them. toVerbalNumber splits off three-digit
 * groups from the lowest one upward, has groupToString spell each group with its scale word, and
 * puts each result in front of the text built so far. While it handles the lowest group it also
 * stores the noun case in entityCase. The getters only read these cached values.
 */
namespace Garrevik.Handy.Text
{
    using System;
    using System.Text;
    using Garrevik.Handy.Util;

    public class VerbalNumber
    {
        /// <summary>
        /// Sort codes choose the gender of "one" and "two" in the lowest group, and choose which
        /// cached string ToString(int) returns.
        /// </summary>
        public const int MALE_SORT = 0;

        public const int FEMALE_SORT = 1;

        /// <summary>
        /// Case codes returned by getCase for the noun after the number: nominative after a final
        /// 1, accusative after a final 2 to 4, and genitive otherwise, including teens and zero.
        /// </summary>
        public const int NOMINITIVE_CASE = 0;

        public const int GENITIVE_CASE = 1;

        public const int ACCUSATIVE_CASE = 2;

        public const int PREPOSITIONAL_CASE = 3;

        /// <summary>
        /// Divisor that splits the number into three-digit groups.
        /// </summary>
        private static readonly BigInteger THOUSAND = new BigInteger("1000");

        private BigInteger number;

        private String maleValue;

        private String femaleValue;

        /// <summary>
        /// Written as a side effect of toVerbalNumber. Both calls in the constructor store the same
        /// value, because it depends only on number.
        /// </summary>
        private int entityCase;

        /// <summary>
        /// The text is parsed by the BigInteger constructor, so any parse error comes from there.
        /// </summary>
        public VerbalNumber(String number) : this(new BigInteger(number))
        {
        }

        /// <summary>
        /// number must be assigned before the two toVerbalNumber calls, because they read it.
        /// </summary>
        public VerbalNumber(BigInteger number)
        {
            this.number = number;
            this.maleValue = this.toVerbalNumber(MALE_SORT);
            this.femaleValue = this.toVerbalNumber(FEMALE_SORT);
        }

        /// <summary>
        /// Worked example for 2021, masculine: the lowest group 21 gives "двадцать один " and sets
        /// the nominative case; group 1 holds 2 and gives "две тысячи "; the result is "две тысячи
        /// двадцать один ".
        /// </summary>
        private String toVerbalNumber(int sort)
        {
            StringBuilder numberStringBuilder = new StringBuilder();

            // Zero needs its own branch, because groupToString returns an empty string for a zero
            // group, so the loop would produce nothing.
            if (this.number.Equals(BigInteger.ZERO))
            {
                this.entityCase = GENITIVE_CASE;

                return "ноль ";
            }

            // The first split leaves the last three digits in low and the rest in high. For
            // 1234567 that gives high 1234 and low 567.
            BigInteger[] bigIntDivision = this.number.divideAndRemainder(THOUSAND);

            BigInteger high = bigIntDivision[0];

            BigInteger low = bigIntDivision[1];

            // Group index: 0 is units, 1 thousands, 2 millions, 3 billions, 4 trillions.
            // groupToString uses it to pick the scale word and the gender.
            int group = 0;

            do
            {
                // low is always below 1000, so intValue keeps the whole value.
                int groupValue = low.intValue();

                // Groups arrive lowest first, so each one is inserted at the front.
                numberStringBuilder.Insert(0, this.groupToString(groupValue, group, sort));

                // Only the lowest group sets the case, because the noun agrees with the last
                // spoken word.
                if (group == 0)
                {
                    // The case follows the last two digits. For
                    // 112 the tens digit is 1, so the case is genitive whatever the units digit
                    // is. For 23 the tens digit is 2 and the units digit is 3, so the case is
                    // accusative.
                    int tensDigit = (groupValue % 100) / 10;

                    int unitsDigit = groupValue % 10;

                    if (tensDigit == 1)
                    {
                        this.entityCase = GENITIVE_CASE;
                    }
                    else
                    {
                        switch (unitsDigit)
                        {
                            case 1:
                                this.entityCase = NOMINITIVE_CASE;

                                break;

                            case 2:
                                this.entityCase = ACCUSATIVE_CASE;

                                break;

                            case 3:
                                this.entityCase = ACCUSATIVE_CASE;

                                break;

                            case 4:
                                this.entityCase = ACCUSATIVE_CASE;

                                break;

                            default:
                                this.entityCase = GENITIVE_CASE;

                                break;
                        }
                    }
                }

                // The loop goes on while either part is non-zero. Zero groups in the middle are
                // therefore still visited and add nothing. For 1000000, group 1 is empty and group
                // 2 gives "один миллион ". The loop stops right after the last non-zero group.
                bigIntDivision = high.divideAndRemainder(THOUSAND);

                high = bigIntDivision[0];

                low = bigIntDivision[1];

                group++;
            }
            while (high.signum() != 0 || low.signum() != 0);

            // Every word is appended with a space after it, so the result ends with a space, as in
            // "двадцать один ".
            return numberStringBuilder.ToString();
        }

        /// <summary>
        /// Takes a group value from 0 to 999. It appends the hundreds word, then either the tens
        /// word and the units word or a single teen word, and then the scale word for the group.
        /// Each part picks its text from the digit and the group index.
        /// </summary>
        private String groupToString(int value, int group, int sort)
        {
            // A zero group adds neither words nor a scale word. That is why 1000000 has no "тысяч"
            // in it.
            if (value == 0)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(32);

            // digit first holds the hundreds digit. Later steps reuse it for the tens
            // digit and then the units digit.
            int digit = value / 100;

            string str = "";

            switch (digit)
            {
                case 1:
                    str = "сто ";

                    break;
                case 2:
                    str = "двести ";

                    break;
                case 3:
                    str = "триста ";

                    break;
                case 4:
                    str = "четыреста ";

                    break;
                case 5:
                    str = "пятьсот ";

                    break;
                case 6:
                    str = "шестьсот ";

                    break;
                case 7:
                    str = "семьсот ";

                    break;
                case 8:
                    str = "восемьсот ";

                    break;
                case 9:
                    str = "девятьсот ";

                    break;
            }

            sb = sb.Append(str);

            str = "";

            // Tens digit. A tens digit of 1 has no entry here because teens are spelled as one
            // word further down, and 0 adds nothing.
            digit = (value % 100) / 10;

            switch (digit)
            {
                case 2:
                    str = "двадцать ";

                    break;
                case 3:
                    str = "тридцать ";

                    break;
                case 4:
                    str = "сорок ";

                    break;
                case 5:
                    str = "пятьдесят ";

                    break;
                case 6:
                    str = "шестьдесят ";

                    break;
                case 7:
                    str = "семьдесят ";

                    break;
                case 8:
                    str = "восемьдесят ";

                    break;
                case 9:
                    str = "девяносто ";

                    break;
            }

            sb = sb.Append(str);

            str = "";

            // tensDigit keeps the tens digit, which decides both the teen branch and the form of the
            // scale word.
            int tensDigit = digit;

            // From here on, digit is the units digit.
            digit = value % 10;

            switch (tensDigit)
            {
                // With a tens digit of 1, the units digit picks one teen word. For example, 14
                // gives "четырнадцать ".
                case 1:
                    switch (digit)
                    {
                        case 0:
                            str = "десять ";

                            break;
                        case 1:
                            str = "одиннадцать ";

                            break;
                        case 2:
                            str = "двенадцать ";

                            break;
                        case 3:
                            str = "тринадцать ";

                            break;
                        case 4:
                            str = "четырнадцать ";

                            break;
                        case 5:
                            str = "пятнадцать ";

                            break;
                        case 6:
                            str = "шестнадцать ";

                            break;
                        case 7:
                            str = "семнадцать ";

                            break;
                        case 8:
                            str = "восемнадцать ";

                            break;
                        case 9:
                            str = "девятнадцать ";

                            break;
                    }

                    break;

                default:
                    switch (digit)
                    {
                        // The gender of "one" and "two" depends on the group. Group 0 follows
                        // sort, group 1 is feminine to agree with "тысяча", and groups 2 and above
                        // are masculine. For example, 2001 feminine gives "две тысячи одна ".
                        case 1:
                            switch (group)
                            {
                                case 0:
                                    if (sort == MALE_SORT)
                                    {
                                        str = "один ";
                                    }
                                    else
                                    {
                                        str = "одна ";
                                    }

                                    break;

                                case 1:
                                    str = "одна ";

                                    break;

                                default:
                                    str = "один ";

                                    break;
                            }

                            break;
                        case 2:
                            switch (group)
                            {
                                case 0:
                                    if (sort == MALE_SORT)
                                    {
                                        str = "два ";
                                    }
                                    else
                                    {
                                        str = "две ";
                                    }

                                    break;

                                case 1:
                                    str = "две ";

                                    break;

                                default:
                                    str = "два ";

                                    break;
                            }

                            break;
                        case 3:
                            str = "три ";

                            break;
                        case 4:
                            str = "четыре ";

                            break;
                        case 5:
                            str = "пять ";

                            break;
                        case 6:
                            str = "шесть ";

                            break;
                        case 7:
                            str = "семь ";

                            break;
                        case 8:
                            str = "восемь ";

                            break;
                        case 9:
                            str = "девять ";

                            break;
                    }

                    break;
            }

            sb = sb.Append(str);

            str = "";

            // The scale word's form comes from the last digits. After a teen it takes the plural
            // form; after a units digit of 1 the singular; after 2 to 4 the paucal form; otherwise
            // the plural. Examples: 11000 gives "одиннадцать тысяч ", 21000 gives "двадцать одна
            // тысяча ", and 300000 gives "триста тысяч ". Group 0 has no case here, so it never
            // gets a scale word.
            switch (group)
            {
                case 1:
                    if (tensDigit == 1)
                    {
                        str = "тысяч ";
                    }
                    else
                    {
                        switch (digit)
                        {
                            case 1:
                                str = "тысяча ";

                                break;
                            case 2:
                            case 3:
                            case 4:
                                str = "тысячи ";

                                break;
                            default:
                                str = "тысяч ";

                                break;
                        }
                    }

                    break;
                case 2:
                    if (tensDigit == 1)
                    {
                        str = "миллионов ";
                    }
                    else
                    {
                        switch (digit)
                        {
                            case 1:
                                str = "миллион ";

                                break;
                            case 2:
                            case 3:
                            case 4:
                                str = "миллиона ";

                                break;
                            default:
                                str = "миллионов ";

                                break;
                        }
                    }

                    break;
                case 3:
                    if (tensDigit == 1)
                    {
                        str = "миллиардов ";
                    }
                    else
                    {
                        switch (digit)
                        {
                            case 1:
                                str = "миллиард ";

                                break;
                            case 2:
                            case 3:
                            case 4:
                                str = "миллиарда ";

                                break;
                            default:
                                str = "миллиардов ";

                                break;
                        }
                    }

                    break;
                case 4:
                    if (tensDigit == 1)
                    {
                        str = "триллионов ";
                    }
                    else
                    {
                        switch (digit)
                        {
                            case 1:
                                str = "триллион ";

                                break;
                            case 2:
                            case 3:
                            case 4:
                                str = "триллиона ";

                                break;
                            default:
                                str = "триллионов ";

                                break;
                        }
                    }

                    break;
            }

            sb = sb.Append(str);

            return sb.ToString();
        }

        /// <summary>
        /// Returns the case that was fixed at construction from the lowest group. Zero gives
        /// genitive.
        /// </summary>
        public int getCase()
        {
            return this.entityCase;
        }

        public BigInteger getNumber()
        {
            return this.number;
        }

        /// <summary>
        /// The masculine spelling is the default text.
        /// </summary>
        public override String ToString()
        {
            return this.maleValue;
        }

        /// <summary>
        /// Any sort code other than the two constants returns null.
        /// </summary>
        public String ToString(int sort)
        {
            switch (sort)
            {
                case MALE_SORT:
                    return this.maleValue;

                case FEMALE_SORT:
                    return this.femaleValue;

                default:
                    return null;
            }
        }
    }
}
