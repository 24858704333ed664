/*
 * Does arithmetic on numbers written as strings of decimal digits with an optional leading minus,
 * so values are not bounded by int or long. Inputs are checked against digit patterns, and signs
 * are stripped and routed so the core loops see only non-negative magnitudes. Mixed-sign addition
 * becomes subtraction and mixed-sign subtraction becomes addition, with stringNumericCompare
 * deciding which magnitude is larger. Addition works in nine-digit chunks, subtraction in
 * four-digit chunks, and multiplication digit by digit with an optional decimal point. Invalid
 * input yields "0", -2 or the first operand instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace PelraVio
{
	public class Math
	{
        static private Converter<int, string> cmd;

        //是否為有效整數字串
        public static bool isNumericString(string s)
		{
			// Accepts an optional '-' followed by one or more digits: "-007" passes; "+5", "5.0"
			// and " 5" do not.
			if(string.IsNullOrEmpty(s) || !Regex.IsMatch(s, @"^[\-]?\d+$"))
            {
				return false;
            }
			return true;
		}

        //是否為有效整數、小數字串
        public static bool isNumericStringWithDot(string s)
        {
            // A fraction needs digits on both sides of the dot: "3.25" passes; "3." and ".5" do
            // not.
            if (string.IsNullOrEmpty(s) || !Regex.IsMatch(s, @"^[\-]?\d+(\.\d+)?$"))
            {
                return false;
            }
            return true;
        }

        //數字字串比較(-1 : smaller, 0 : equal, 1 : greater  -2 : error)
        public static int stringNumericCompare(string a,string b)
        {
            if(string.IsNullOrEmpty(a))
            {
                a = "0";
            }
            if (string.IsNullOrEmpty(b))
            {
                b = "0";
            }
            if (!isNumericString(a))
			{
				return -2;
            }
			if (!isNumericString(b))
			{
				return -2;
            }

			// Stripping leading zeros makes equal values equal as text; a leading '-' stops this
			// loop, and for two negatives the recursive call strips the magnitudes.
			while (a.Substring(0, 1) == "0" && a.Length>1)
			{
				a=a.Remove(0,1);
			}

			while (b.Substring(0, 1) == "0" && b.Length > 1)
			{
				b = b.Remove(0, 1);
			}

			if (a == b)
            {
				return 0;
            }

			if (a.Substring(0, 1) == "-" && b.Substring(0, 1) != "-")
			{
				return -1;
			}

			if (a.Substring(0, 1) != "-" && b.Substring(0, 1) == "-")
			{
				return 1;
			}

			if (a.Substring(0, 1) == "-" && b.Substring(0, 1) == "-")
			{
				// Two negatives compare their magnitudes in swapped order: -5 against -12 calls
				// compare("12","5"), which gives 1, so -5 is the greater.
				return stringNumericCompare(b.Substring(1), a.Substring(1));
			}

			// Without leading zeros, a shorter digit string is smaller, and at equal length a
			// character comparison orders the digits: "99" against "100" gives -1 by length.
			if(a.Length<b.Length || (a.Length == b.Length && string.Compare(a,b)<0))
            {
				return -1;
			}

			return 1;
		}

        /// <summary>
        /// Truncates toward zero by cutting off the fraction, so "-3.7" gives "-3"; anything that
        /// is not a number gives "0".
        /// </summary>
        public static string trimToInt(string s)
        {
			if (isNumericStringWithDot(s))
			{
				int idx = s.IndexOf(".");
				if (idx >= 0)
				{
					return s.Substring(0, idx);
				}
				else
				{
					return s;
				}
			}else if(isNumericString(s))
            {
				return s;
			}
            else
            {
				return "0";
            }
		}

		//字串相加
		public static string stringAddition(string a, string b)
        {
			if (string.IsNullOrEmpty(a))
			{
				a = "0";
			}
			if (string.IsNullOrEmpty(b))
			{
				b = "0";
			}
			if (!isNumericString(a))
			{
				return "0";
			}
			if (!isNumericString(b))
			{
				return a;
			}

            //負號判斷
            if (a[0] == '-' && b[0] != '-')
            {
                // Mixed signs become a subtraction of magnitudes: -5 + 3 calls
                // stringSubtraction("3","5"), which gives "-2".
                return Math.stringSubtraction(b, a.Substring(1));
            }
            if (b[0] == '-' && a[0] != '-')
            {
                return Math.stringSubtraction(a, b.Substring(1));
            }
            bool hasMinus = false;
            if (a[0] == '-' && b[0] == '-')
            {
                a = a.Remove(0,1);
                b = b.Remove(0, 1);
                hasMinus = true;
            }

            while (a.Substring(0,1)=="0" && a.Length>1)
            {
                a = a.Remove(0, 1);
            }

			while (b.Substring(0, 1) == "0" && b.Length > 1)
			{
				b = b.Remove(0, 1);
			}

            //長度相同化
            while(a.Length>b.Length)
            {
                b = "0" + b;
            }
            while (b.Length > a.Length)
            {
                a = "0" + a;
            }

            #region 升級算法
            // MaxDigit comes out as 9, because int.MaxValue times 0.1f rounds to a nine-digit
            // value; DecimalLimit is therefore 10^9. Two chunks plus a carry reach at most
            // 1,999,999,999, which still fits in an int.
            int MaxDigit = (int)(System.Math.Round(int.MaxValue * 0.1f)).ToString().Length;
            int DecimalLimit = Convert.ToInt32(System.Math.Pow(10, Convert.ToDouble(MaxDigit)));

            int lastCarry = 0;
            string result = string.Empty;
            for (int i = a.Length - 1; i >= 0; i -= MaxDigit)
            {
                int num = int.Parse(a.Substring(i - MaxDigit + 1 < 0 ? 0 : i - MaxDigit + 1, i - MaxDigit + 1 < 0 ? i + 1 : MaxDigit))
                    + int.Parse(b.Substring(i - MaxDigit + 1 < 0 ? 0 : i - MaxDigit + 1, i - MaxDigit + 1 < 0 ? i + 1 : MaxDigit))
                    + lastCarry;

                lastCarry = num / DecimalLimit;
                string partialResult = (num % DecimalLimit).ToString();
                // Inner chunks are zero-padded back to nine digits to keep their place value; the
                // leftmost short chunk is padded only when a carry will be written in front of it.
                // Example: "9999999999" + "1" gives "000000000" with carry 1 from the low chunk,
                // then 9 + 0 + 1 = 10 from the top digit, so the result is "10000000000".
                if (i - MaxDigit + 1 >= 0 || lastCarry != 0)
                {
                    while (partialResult.Length < MaxDigit)
                    {
                        partialResult = "0" + partialResult;
                    }
                }
                result = partialResult + result;
            }

            if (lastCarry != 0)
            {
                result = lastCarry.ToString() + result;
            }

            while (result.Substring(0, 1) == "0" && result.Length > 1)
            {
                result = result.Remove(0, 1);
            }

            if (hasMinus)
            {
                result = "-" + result;
            }

            return result;
            #endregion
        }

		//字串相減
		public static string stringSubtraction(string a, string b)
        {
			if (string.IsNullOrEmpty(a))
			{
				a = "0";
			}
			if (string.IsNullOrEmpty(b))
			{
				b = "0";
			}
			if (!isNumericString(a))
			{
				return "0";
			}
			if (!isNumericString(b))
			{
				return a;
			}
            //負號判斷
            if (a[0] == '-' && b[0] != '-')
            {
                // -a - b equals -(a + b), and a - (-b) equals a + b.
                return "-" + Math.stringAddition(a.Substring(1), b);
            }
            if (b[0] == '-' && a[0] != '-')
            {
                return Math.stringAddition(a, b.Substring(1));
            }
            if (a[0] == '-' && b[0] == '-')
            {
                // -a - (-b) equals b - a, so the magnitudes are swapped: -3 - (-8) becomes 8 - 3 =
                // 5.
                a = a.Remove(0, 1);
                b = b.Remove(0, 1);
                string temp = a;
                a = b;
                b = temp;
            }

            while (a.Substring(0, 1) == "0" && a.Length > 1)
            {
                a = a.Remove(0, 1);
            }

            while (b.Substring(0, 1) == "0" && b.Length > 1)
            {
                b = b.Remove(0, 1);
            }

            // Gives "0" when a equals b; when a is smaller the difference b - a is returned negated.
            int compareResult = Math.stringNumericCompare(a, b);
            if (compareResult == 0)
            {
                return "0";
            }
            if (compareResult < 0)
            {
                return "-" + Math.stringSubtraction(b, a);
            }
            //長度相同化
            while (a.Length > b.Length)
            {
                b = "0" + b;
            }

            // lastNum is the borrow, 0 or 1, taken from the four-digit chunk to the right.
            int lastNum = 0;
            string result = string.Empty;
            for (int i = a.Length-1; i >=0; i-=4)
            {
                int minuend = int.Parse(a.Substring(i- 4+1<0?0: i- 4+1, i- 4+1<0? i+1: 4));
                int subtraction = int.Parse(b.Substring(i - 4+1<0?0: i- 4+1, i- 4+1 < 0 ? i + 1 : 4));
                int num;

                if (minuend- lastNum< subtraction)
                {
                    // Borrowing puts a '1' in front of the chunk, which adds 10^4 to a full chunk.
                    // Because a > b at this point, the leftmost and possibly shorter chunk never
                    // borrows. Example: 10000 - 1 gives 10000 - 1 = 9999 with a borrow in the low
                    // chunk, then 1 - 0 - 1 = 0 in the top digit; stripping leading zeros leaves
                    // "9999".
                    minuend = int.Parse("1"+ a.Substring(i - 4+1<0?0: i- 4+1, i- 4+1<0?i+1: 4));
                    num = minuend - subtraction- lastNum;
                    lastNum = 1;
                }
                else
                {
                    num = minuend - subtraction- lastNum;
                    lastNum = 0;
                }

                string partialResult = num.ToString();
                if(i - 4 + 1 >= 0)
                {
                    while(partialResult.Length<4)
                    {
                        partialResult = "0" + partialResult;
                    }
                }

                result = partialResult + result;
            }

            while (result.Substring(0, 1) == "0" && result.Length > 1)
            {
                result = result.Remove(0, 1);
            }

            return result;
        }

		//字串相乘
		public static string stringMultiplication(string a, string b)
        {
			if (!isNumericStringWithDot(a) || !isNumericStringWithDot(b))
			{
				return "0";
			}

            bool hasDot = false;
            string aDot = string.Empty;
            string bDot = string.Empty;

            if (a.IndexOf(".")>= 0)
            {
                int idx = a.IndexOf(".");
                hasDot = true;

                aDot = a.Substring(idx + 1);
                // Trailing fraction zeros are dropped from both aDot and a itself, keeping at
                // least one fraction digit: "2.500" becomes "2.5", then "25" once the dot is
                // removed.
                while(aDot[aDot.Length - 1] == '0' && aDot.Length>1)
                {
                    aDot = aDot.Remove(aDot.Length - 1, 1);

                    a = a.Remove(a.Length - 1, 1);
                }

                a = a.Remove(idx,1);
            }

            if (b.IndexOf(".") >= 0)
            {
                int idx = b.IndexOf(".");
                hasDot = true;

                bDot = b.Substring(idx + 1);
                while (bDot[bDot.Length - 1] == '0' && bDot.Length > 1)
                {
                    bDot = bDot.Remove(bDot.Length - 1, 1);

                    b = b.Remove(b.Length - 1, 1);
                }

                b = b.Remove(idx, 1);
            }

            bool hasMinus = false;
            if ((a[0]=='-' && b[0]!='-') || (b[0] == '-' && a[0] != '-'))
            {
                hasMinus = true;
            }

            if (a[0] == '-')
            {
                a = a.Remove(0,1);
            }

            if (b[0] == '-')
            {
                b = b.Remove(0, 1);
            }

            while (a[0] == '0' && a.Length > 1)
            {
                a = a.Remove(0, 1);
            }

			while (b[0] == '0' && b.Length > 1)
			{
				b = b.Remove(0, 1);
			}

			// c holds the product's digits with the most significant first; a product has at most
			// a.Length + b.Length digits.
			int[] c = new int[a.Length+b.Length];

			for (int i = b.Length-1; i >=0; i--)
            {
                int carry = 0;
                int move = (b.Length-1)-i;
                for(int j=a.Length-1; j>=0; j--)
                {
                    // Digit b[i] times a[j] lands move + (a.Length - 1 - j) places from the right
                    // end of c, where it is added to what earlier rows left there.
                    int num = (b[i] - '0') * (a[j] - '0') + c[(c.Length - 1) - move - (a.Length - 1 - j)] + carry;
                    
                    c[(c.Length-1)-move-(a.Length-1-j)] = num % 10;
                    carry = num / 10;
                }

                int tempResult = (c.Length - 1) - move - a.Length;
                while (carry != 0)
                {
                    int num = c[tempResult] + carry;

                    c[tempResult] = num % 10;
                    carry = num / 10;

                    tempResult--;
                }
            }

            string res = string.Join(String.Empty, Array.ConvertAll<int, string>(c, delegate (int digit)
            {
                return digit.ToString();
            }));

			while (res[0] == '0' && res.Length > 1)
			{
				res = res.Remove(0, 1);
			}

            if (hasDot)
            {
                while (res.Length <= aDot.Length + bDot.Length)
                {
                    res = "0" + res;
                }
            }

            if(hasMinus)
            {
                res = "-" + res;
            }

            if (hasDot)
            {
                // The point goes aDot.Length + bDot.Length digits from the right, counted from the
                // end so the sign added above doesn't shift it. Example: "1.5" times "-0.20"
                // multiplies 15 by 2 to get 30, pads it to "030" and yields "-0.30".
                res = res.Insert(res.Length - aDot.Length - bDot.Length, ".");
            }

            // An all-zero fraction is removed, so "2.5" times "2" gives "5" rather than "5.0".
            if (hasDot && Regex.IsMatch(res.Substring(res.IndexOf(".")+1), @"^0+$"))
            {
                res = res.Remove(res.IndexOf("."));
            }

            return res;
		}

        /// <summary>
        /// Integer division by repeated subtraction, so the loop runs once per unit of the
        /// quotient; whatever is left below D becomes the remainder.
        /// </summary>
        private static DivisionResult divide(string N, string D)
        {
            DivisionResult result = new DivisionResult();
            result.Quotient = "0";
            result.Remainder = N;
            while (stringNumericCompare(result.Remainder, D) >= 0)
            {
                result.Quotient = stringAddition(result.Quotient, "1");
                result.Remainder = stringSubtraction(result.Remainder, D);
            }

            return result;
        }
    }
}
