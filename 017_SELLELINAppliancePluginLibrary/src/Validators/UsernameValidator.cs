/*
 * Checks a user name one character at a time. It returns false with a message at the first blank,
 * space or other disallowed character, or true with a success message. err is set on every path.
 */
using System;

namespace SELLELIN.AppliancePluginLibrary
{
    /// <summary>
    /// The appliance's rule for user names (as the EditModel's Config.IsUsernameValid): not blank;
    /// letters, digits and ! # $ % &amp; ' ( ) - . @ ^ _ { } ~ only, no whitespace.
    /// </summary>
    public static class UsernameValidator
    {
        public static bool IsUsernameValid(string name, out String err)
        {
            // Null and empty names fail here. A name made only of spaces passes this check and is
            // then caught in the loop as a space.
            if (String.IsNullOrEmpty(name))
            {
                err = "Invalid username. The username is blank.";
                return false;
            }

            for (int i = 0; i < name.Length; ++i)
            {
                if (!ValidUsernameChar(name[i]))
                {
                    if (name[i] == ' ')
                        err = "Spaces are not allowed in usernames.";
                    else
                        err = "Invalid character '" + name[i] + "' in username.";

                    return false;
                }
            }

            err = "Username is valid";
            return true;
        }

        private static bool ValidUsernameChar(char ch)
        {
            // Char.IsLetterOrDigit accepts letters and digits of any script, not only ASCII, so
            // names with accented letters pass.
            if (Char.IsLetterOrDigit(ch))
                return true;

            switch (ch)
            {
                case '!':
                case '#':
                case '$':
                case '%':
                case '&':
                case '\'':
                case '(':
                case ')':
                case '-':
                case '.':
                case '@':
                case '^':
                case '_':
                case '{':
                case '}':
                case '~':
                    return true;
                default:
                    return false;
            }
        }
    }
}
