/*
 * Checks the format of user input: email addresses, eight-digit phone numbers with restricted
 * leading digits, and user names, each by regular expression. An email's domain must also resolve
 * or look like a valid host. Each check returns false instead of throwing, including on null
 * input.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using UnityEngine;

namespace PelraVio
{
	public class Validation
	{
		public static bool isEmail(string str)
		{
			try
            {
				if (Regex.IsMatch(str, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                {
					// The pattern allows only one '@', so the text after it is the whole domain.
					int idx = str.LastIndexOf('@');
					if (idx >= 0)
					{
						string host = str.Substring(idx + 1);
						if (isHostExist(host))
						{
							return true;
						}
					}
                }
            }catch{}
			return false;
		}

        public static bool isPhone(string str)
        {
            try
            {
                if (Regex.IsMatch(str, @"^[46][0-9]{7}$|^[58][1-79][0-9]{6}$|^7[0-3][0-9]{6}$|^9[1-8][0-9]{6}$|^9[0][1-9][0-9]{5}$", RegexOptions.IgnoreCase))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public static bool isUsername(string str)
		{
			try
			{
				// Requires a letter first, then at least five letters, digits or underscores, so
				// six characters minimum: "a12345" passes; "1abcde" and "abcde" do not.
				if (Regex.IsMatch(str, @"^[\p{L}][\p{L}\w]{5,}$", RegexOptions.IgnoreCase))
				{
                    return true;
                }
			}catch{}
			return false;
		}

		public static bool isHostExist(string host)
        {
			if(!string.IsNullOrEmpty(host) && host.Length <= 126)
            {
				try
                {
					// GetHostEntry blocks the calling thread until DNS answers or fails. Any
					// exception falls through to the syntax check below, so a well-formed but
					// unresolvable domain still passes.
					IPHostEntry hostEntry = Dns.GetHostEntry(host);
					return true;
                }
				catch
                {
					//可能沒有網路，這時候靠自己判斷
					return Uri.CheckHostName(host) != UriHostNameType.Unknown;
                }
            }
			return false;
        }
	}
}
