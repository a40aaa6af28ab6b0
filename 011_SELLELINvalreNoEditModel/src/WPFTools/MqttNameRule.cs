/*
 * Three WPF validation rules check MQTT client names, publish topics and subscribe topics. Each
 * Validate turns null or non-string input into a fixed failure and otherwise calls its class's
 * static IsNameValid, which returns the verdict and sets err to the message shown to the user. The
 * two topic rules share the same extra punctuation set. Subscribe topics also allow '#', '+' and
 * '$', and the placement of these characters is then checked one rule at a time, returning the
 * first failure found.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.EditModel.WPFTools
{
    /// <summary>
    /// MQTT Client name validation rule
    /// </summary>
    public class MqttNameRule : ValidationRule
    {
        public MqttNameRule()
        {
        }

        public override ValidationResult Validate(Object value, System.Globalization.CultureInfo cultureInfo)
        {
            string err;
            bool isValid;

            string qName = value as string;
            if (qName != null)
            {
                isValid = MqttNameRule.IsNameValid(qName, out err);
            }
            else
            {
                err = "A string value is required for this field.";
                isValid = false;
            }

            return new ValidationResult(isValid, err);
        }

        /// <summary>
        /// An empty name fails first. The scan then stops at the first character outside the
        /// allowed set and gives a space its own message: "my client" fails on the space.
        /// </summary>
        public static bool IsNameValid(string name, out string err)
        {
            //
            // Valid characters are: Unicode letters, numbers, '_','-','.','/','%'
            //
            if (String.IsNullOrEmpty(name))
            {
                err = "Invalid MQTT name. The name is blank.";
                return false;
            }
            for (int i = 0; i < name.Length; ++i)
            {
                if (!ValidChar(name[i]))
                {
                    if (name[i] == ' ')
                    {
                        err = "Spaces are not allowed in MQTT names.";
                    }
                    else
                    {
                        err = "Invalid character '" + name[i] + "' in MQTT name.";
                    }
                    return false;
                }
            }

            err = "MQTT name is valid";
            return true;
        }

        private static bool ValidChar(char ch)
        {
            // Char.IsLetterOrDigit accepts Unicode letters and digits, not just ASCII ones.
            return Char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' || ch == '.' || ch == '/' || ch == '%';
        }

    }



    public class MqttPublishTopicRule : ValidationRule
    {
        private const string legalCharSet = "~!@%^&*_-=[]:.?";

        public MqttPublishTopicRule()
        {

        }

        public override ValidationResult Validate(Object value, System.Globalization.CultureInfo cultureInfo)
        {
            string err;
            bool isValid;

            string pubTopic = value as string;
            if (pubTopic != null)
            {
                isValid = MqttPublishTopicRule.IsNameValid(pubTopic, out err);
            }
            else
            {
                err = "A string value is required for this field.";
                isValid = false;
            }

            return new ValidationResult(isValid, err);
        }

        /// <summary>
        /// Publish topics cannot contain wildcards: '+', '#' and '$' are outside the allowed set,
        /// so "a/+/c" fails on '+'.
        /// </summary>
        public static bool IsNameValid(string name, out string err)
        {
            if (String.IsNullOrEmpty(name))
            {
                err = "Invalid empty publish topic.";
                return false;
            }
            // Two slashes in a row would form an empty topic level. A single leading or trailing
            // slash is not checked here and passes.
            if (name.Contains("//"))
            {
                err = "Invalid publish topic: missing level specification.";
                return false;
            }
            for (int i = 0; i < name.Length; ++i)
            {
                if (!ValidChar(name[i]))
                {
                    if (name[i] == ' ')
                    {
                        err = "Best practices recommend the disallowance of spaces in the publish topic.";
                    }
                    else
                    {
                        err = "Invalid character '" + name[i] + "' in the publish topic.";
                    }
                    return false;
                }
            }

            err = "Publish topic is valid";
            return true;
        }

        private static bool ValidChar(char ch)
        {
            // Letters, digits, the legalCharSet punctuation and '/' are the only characters
            // accepted.
            return (Char.IsLetterOrDigit(ch) || IsInValidCharSet(ch) || ch == '/');
        }

        private static bool IsInValidCharSet(char ch)
        {
            // The character is wrapped in a one-character string so that string.Contains can test
            // whether it is in the set.
            return MqttPublishTopicRule.legalCharSet.Contains(new string(ch, 1)); 
        }

    }

    public class MqttSubscribeTopicRule : ValidationRule
    {
        private const string legalCharSet = "~!@%^&*_-=[]:.?";

        public MqttSubscribeTopicRule()
        {

        }

        public override ValidationResult Validate(Object value, System.Globalization.CultureInfo cultureInfo)
        {
            string err;
            bool isValid;

            string subTopic = value as string;
            if (subTopic != null)
            {
                isValid = MqttSubscribeTopicRule.IsNameValid(subTopic, out err);
            }
            else
            {
                err = "A string value is required for this field.";
                isValid = false;
            }

            return new ValidationResult(isValid, err);
        }

        /// <summary>
        /// The checks run in a fixed order and the first failure wins: empty topic, empty level,
        /// bare '#', '#' placement, bare '+', all-wildcard topics, then a per-character scan that
        /// also checks each '+' and '$'.
        /// </summary>
        public static bool IsNameValid(string name, out string err)
        {
            if (String.IsNullOrEmpty(name))
            {
                err = "Invalid empty subscribe topic.";
                return false;
            }
            if (name.Contains("//"))
            {
                err = "Invalid subscribe topic: missing level specification.";
                return false;
            }
            // A bare '#' would match every topic, so it is refused before the placement check.
            if (name.Equals("#"))
            {
                err = "Best practices recommend the disallowance of multi-level wildcard as the complete subscribe topic.";
                return false;
            }
            //
            // Multi-level wildcard is only allowed once and must come at the end of the topic
            //
            if (name.Contains("#"))
            {
                // Only the first '#' is found, so a second '#' means the first one is not last and
                // the topic fails, as with "a/#/#". The || short-circuits, so name[index-1] is
                // read only when '#' is the last character. Because a bare "#" was rejected above,
                // index is then at least 1. "a/#" passes and "a#" fails.
                int index = name.IndexOf("#");
                if (index != name.Length - 1 || name[index-1] != '/')
                {
                    err = "Multi-level wildcard may only appear once and it must be at the end of the subscribe topic.";
                    return false;
                }
            }
            if (name.Equals("+"))
            {
                err = "Best practices recommend the disallowance of single-level wildcard as the complete subscribe topic.";
                return false;
            }

            //
            // Detect an ALL wildcard topic, such as: 
            // +/+/+  or +/#
            // +/+/+/+  or +/+/+/#
            // Note that these topic definitions aren't the only possible forms of an ALL wildcard topic.
            //
            if (name.StartsWith("+"))
            {
                // Splits on '/' and treats the topic as all-wildcard when every level is '+',
                // except that the last level may be '#'. "+/+/#" is rejected, while "+/a" stops at
                // level "a" and moves on.
                bool isAllWildTopic = true;
                char delimiter = '/';
                string[] topics = name.Split( new char[] {delimiter});
                for (int i = 0; i < topics.Length; i++)
                {
                    if (!topics[i].Equals("+"))
                    {
                        if (i == topics.Length - 1 && topics[i].Equals("#"))
                            continue;
                        else
                        {
                            isAllWildTopic = false;
                            break;
                        }
                    }
                }
                if (isAllWildTopic)
                {
                    err = "Best practices recommend the disallowance of an ALL wildcard subscribe topic. " + name + " is illegal.";
                    return false;
                }
            }

            // ValidChar here also accepts '#', '+' and '$'. The loop does not check '#' further
            // because its placement was settled above.
            for (int i = 0; i < name.Length; ++i)
            {
                if (!ValidChar(name[i]))
                {
                    if (name[i] == ' ')
                    {
                        err = "Best practices recommend the disallowance of spaces in the subscribe topic.";
                    }
                    else
                    {
                        err = "Invalid character '" + name[i] + "' in the subscribe topic.";
                    }
                    return false;
                }

                if (name[i].Equals('+'))
                {
                    //
                    // Single-level wildcard, it must be preceded and followed by a '/' except in these cases:
                    //   name starts with a +
                    //       name = +/b/c  -or-
                    //   name ends with a +
                    //       name = a/b/+
                    //
                    string msg = "Invalid use of single-level wildcard in the subscribe topic. Sample valid usage: ";
                    // At index 0 the topic has at least two characters, since a bare "+" was
                    // rejected earlier, so name[i + 1] is in range. "+/b" passes and "+b" fails.
                    if (i == 0)
                    {
                        if (name[i + 1].Equals('/') == false)
                        {
                            err = msg + "+/b/c";
                            return false;
                        }
                    }
                    else if (i == name.Length - 1)
                    {
                        // At the last index, '+' must follow a '/': "a/b/+" passes and "a/b+"
                        // fails.
                        if (name[i - 1].Equals('/') == false)
                        {
                            err = msg + "a/b/+";
                            return false;
                        }
                    }
                    else
                    {
                        // A '+' inside the topic must fill a whole level: "a/+/c" passes and
                        // "a/x+/c" fails.
                        if ( (name[i - 1].Equals('/') == true) && (name[i + 1].Equals('/') == true) )
                        {
                            continue;
                        }
                        else
                        {
                            err = msg + "a/+/c";
                            return false;
                        }
                    }
                }
                else
                {
                    if (name[i].Equals('$'))
                    {
                        string msg = "Invalid use of '$' in the subscribe topic. '$' may only be used with $SYS-topics (e.g., $SYS/broker/version).";
                        // '$' is allowed only as the first character of a topic that starts with
                        // "$SYS/"; "a/$SYS/x" fails here.
                        if (i != 0)
                        {
                            err = msg;
                            return false;
                        }
                        else if (!name.StartsWith("$SYS/"))
                        {
                            err = msg;
                            return false;
                        }
                        else
                        {
                            // Jumps to the '/' at index 4. The loop's ++i then resumes at index 5,
                            // the first character after "$SYS/", such as 'b' in "$SYS/broker".
                            i = 4;
                        }
                    }
                }
            }


            err = "Subscribe topic is valid";
            return true;
        }

        private static bool ValidChar(char ch)
        {
            // Extends the publish character set with '#', '+' and '$'; the earlier checks and the
            // loop limit where these can appear.
            return (Char.IsLetterOrDigit(ch) || IsInValidCharSet(ch) || ch == '/' || ch == '#' || ch == '+' || ch == '$');
        }

        private static bool IsInValidCharSet(char ch)
        {
            return MqttSubscribeTopicRule.legalCharSet.Contains(new string(ch, 1));
        }

    }
}
