/*
 * Classifies characters with the shared _rx pattern to count and weigh strings, and maps a
 * string's first character code to an entry in firstLetterArray. The three counting methods test
 * each char on its own against _rx, so they split a string the same way.
 */
using System;

namespace dratania.Models
{
    public partial class StringHelper
    {
        public const int TEXT_COUNT = 140;

        public const int HANZI_START = 19968;
        public const int HANZI_COUNT = 20902;


        public static bool isChinese(string str)
        {
            // The whole string is tested at once, so the result depends on how _rx is anchored,
            // unlike the per-character loops below.
            if (_rx.IsMatch(str))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// 返回字符串的长度，如果全是汉字得话就是字数，如果全是字母就是字母数*0.5
        /// </summary>
        public static int stringLength(string str)
        {
            double length = 0;
            for (int i = 0; i < str.Length; i++)
            {
                if (_rx.IsMatch(str[i].ToString()))
                {
                    length++;
                }
                else
                {
                    length += 0.5;
                }
            }


            // Math.Round defaults to banker's rounding, so a half total goes to the even integer:
            // three non-matching chars give 1.5 and return 2, while one gives 0.5 and returns 0.
            return (int)Math.Round(length);
        }

        /// <summary>
        /// 返回输入字符串的长度，如果全是汉字的话就是字数，如果全是字母或者数字的话就是0.5。
        /// </summary>
        /// <param name="str">要计算的字符串</param>
        /// <param name="chineseCount">汉字字个数</param>
        /// <param name="charCount">字母数字个数</param>
        public static int stringLength(string str,ref int chineseCount,ref int charCount)
        {
            double length = 0;
            for (int i = 0; i < str.Length;i++)
            {
                if (_rx.IsMatch(str[i].ToString()))
                {
                    length++;
                    // Both ref counters are added to rather than reset, so totals build on
                    // whatever values the caller passes in.
                    chineseCount++;
                }
                else
                {
                    length+=0.5;
                    charCount++;
                }
            }

            return (int)Math.Round(length);
        }

        /// <summary>
        /// This uses the same split as stringLength but only counts. charCount is a double yet
        /// rises by whole steps.
        /// </summary>
        public static void ChineseNChar(string str,ref int chineseCount,ref double charCount )
        {
            for (int i = 0; i < str.Length; i++)
            {
                if (_rx.IsMatch(str[i].ToString()))
                {
                    chineseCount++;
                }
                else
                {
                    charCount++;
                }
            }
        }

        /// <summary>
        /// 获取字符串的拼音首字母
        /// </summary>
        public static string GetCharSpellCode(string CnChar)
        {
            // Only the first char decides the result, and later chars are ignored.
            UInt16 CnCharCode = CnChar.ToCharArray()[0];

            // The offset is a zero-based index into firstLetterArray. For example, a char code of
            // 19970 gives offset 2.
            int offset = CnCharCode - HANZI_START;


            if (offset >= 0 && offset <= HANZI_COUNT)
            {
                return firstLetterArray[offset].ToString();
            }
            else
            {
                // A char outside the range, such as one whose code is below 19968, returns the
                // whole input string rather than just its first char.
                return CnChar;
            }


        }
    }
}
