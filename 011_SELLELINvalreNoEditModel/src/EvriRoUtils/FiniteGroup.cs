using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.EditModel.EvriRoUtils
{
    /// <summary>
    /// The filter is composed of FiniteGroups which are quantified by the properties of this class.  Generally,
    /// they represent the beginning and ending of a filter.  The group is broken up into tokens
    /// which are subsets of the group string.  This class also has small methods to help do filter
    /// operations.
    /// </summary>
    public class FiniteGroup
    {
        /// <summary>
        /// Gets the list of tokens which make up this group.
        /// </summary>
        public List<FiniteToken> Tokens
        {
            get
            {
                return tokens;
            }
        }

        private readonly List<FiniteToken> tokens = new List<FiniteToken>();


        /// <summary>
        /// Creates a new instance of <see cref="FiniteGroup"/> class.
        /// </summary>
        public FiniteGroup()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="FiniteGroup"/> class.
        /// </summary>
        /// <param name="filter">The Filter.</param>
        public FiniteGroup(string filter)
        {
            //This little algorithm only checks for names and array indices.

            int lastEndInd = 0;
            // The filter is split into literal and bracketed tokens. For example "Item[2]x" gives
            // ConstToken "Item", IndiceToken "[2]" and ConstToken "x". A '[' without a following
            // ']' stays in the literal text.
            int startInd = filter.IndexOf('[');
            int endInd;
            if (startInd >= 0)
                endInd = filter.IndexOf(']', startInd);
            else
                endInd = -1;

            while (endInd >= 0)
            {
                if (lastEndInd < startInd)
                {
                    Tokens.Add(new ConstToken(filter.Substring(lastEndInd, startInd - lastEndInd)));
                }

                Tokens.Add(new IndiceToken(filter.Substring(startInd, endInd - startInd + 1)));
                lastEndInd = endInd + 1;

                startInd = filter.IndexOf('[', lastEndInd);
                if (startInd >= 0)
                    endInd = filter.IndexOf(']', startInd);
                else
                    endInd = -1;

            }

            if (lastEndInd < filter.Length)
            {
                Tokens.Add(new ConstToken(filter.Substring(lastEndInd)));
            }
        }

        /// <summary>
        /// Checks to see if the filter starts in some way.
        /// </summary>
        /// <param name="text">The text to check.</param>
        /// <param name="index">The beginning index for the check.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>The new index in text.</returns>
        public Boolean Match(string text, ref int index, Boolean ignoreCase)
        {
            // Tokens match in order, each advancing index past the text it consumed; the first
            // failure stops the match.
            foreach (FiniteToken token in tokens)
            {
                if (!token.Match(text, ref index, ignoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks to see if the filter can end in some way.
        /// </summary>
        /// <param name="text">The text to check.</param>
        /// <param name="index">The ending-index for the check.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>The new index in text.</returns>
        public Boolean MatchReverse(string text, ref int index, Boolean ignoreCase)
        {
            // Tokens match from last to first, each moving index left to just before the text it
            // consumed.
            for (int i = tokens.Count - 1; i >= 0; i--)
            {
                if (!tokens[i].MatchReverse(text, ref index, ignoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks to see if the first character of this group equals the first base variable
        /// character.  If the filter could include an array, and doesn't start with a constant
        /// this will always return true.
        /// </summary>
        /// <param name="ch">The first character of the entry.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>True if the character could match the first character.</returns>
        public Boolean MatchFirstChar(char ch, Boolean ignoreCase)
        {
            // An empty group never matches any first character.
            return (tokens.Count > 0 && tokens[0].MatchFirstChar(ch, ignoreCase));
        }

        /// <summary>
        /// Checks to see if the last character of this group equals the last base variable
        /// character.  If the filter could include an array at the end, and doesn't end with a constant
        /// this will always return true.
        /// </summary>
        /// <param name="ch">The first character of the entry.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>True if the character could match the last character.</returns>
        public Boolean MatchLastChar(char ch, Boolean ignoreCase)
        {
            return (tokens.Count > 0 && tokens[tokens.Count - 1].MatchLastChar(ch, ignoreCase));
        }
    }

    /// <summary>
    /// Contains the information about a filter token in a filter group.
    /// </summary>
    public abstract class FiniteToken
    {
        /// <summary>
        /// Checks to see if the filter starts in some way.
        /// </summary>
        /// <param name="text">The text to check.</param>
        /// <param name="index">The beginning index for the check.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>The new index in text.</returns>
        public abstract Boolean Match(string text, ref int index, Boolean ignoreCase);

        /// <summary>
        /// Checks to see if the filter can end in some way.
        /// </summary>
        /// <param name="text">The text to check.</param>
        /// <param name="index">The ending-index for the check.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>The new index in text.</returns>
        public abstract Boolean MatchReverse(string text, ref int index, Boolean ignoreCase);

        /// <summary>
        /// Checks to see if this token can start with the given character.
        /// </summary>
        /// <param name="ch">The first character to check.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>True if this token can start with the given character.  True if there are no cases.
        /// Defaults to true.</returns>
        public abstract Boolean MatchFirstChar(char ch, Boolean ignoreCase);

        /// <summary>
        /// Checks to see if this token can end with the given character.
        /// </summary>
        /// <param name="ch">The last character to check.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>True if this token can end with the given character.  True if there are no cases.
        /// Defaults to true.</returns>
        public abstract Boolean MatchLastChar(char ch, Boolean ignoreCase);
    }

    /// <summary>
    /// This is a constant string portion of a FiniteGroup.  It is any regular string.
    /// </summary>
    public class ConstToken : FiniteToken
    {
        /// <summary>
        /// Gets or sets the key of the string.
        /// </summary>
        public string Key
        {
            get;
            set;
        }

        /// <summary>
        /// Creates a new instance of <see cref="ConstToken"/> class.
        /// </summary>
        public ConstToken()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="ConstToken"/> class.
        /// </summary>
        /// <param name="key">The constant string.</param>
        public ConstToken(string key)
        {
            Key = key;
        }

        /// <summary>
        /// Checks to see if this token matches the front of a string.
        /// </summary>
        /// <param name="text">The text to check.</param>
        /// <param name="index">The starting location of the check.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>The index after the end of the match.</returns>
        public override Boolean Match(string text, ref int index, Boolean ignoreCase)
        {
            if (StringUtility.ExactMatch(Key, text, ref index, ignoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks to see if this token matches the end of a string.
        /// </summary>
        /// <param name="text">The text to check.</param>
        /// <param name="index">The ending index of the check.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>The index after the end of the match.</returns>
        public override Boolean MatchReverse(string text, ref int index, Boolean ignoreCase)
        {
            if (StringUtility.ExactMatchReverse(Key, text, ref index, ignoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks to see if this token can start with the given character.
        /// </summary>
        /// <param name="ch">The first character to check.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>True if this token can start with the given character.  Checks
        /// the first character of the constant string.</returns>
        public override Boolean MatchFirstChar(char ch, Boolean ignoreCase)
        {
            return (Key.Length > 0 && StringUtility.CharMatch(Key[0], ch, ignoreCase));
        }

        /// <summary>
        /// Checks to see if this token can end with the given character.
        /// </summary>
        /// <param name="ch">The last character to check.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>True if this token can end with the given character.  Checks
        /// the last character of the constant string.</returns>
        public override Boolean MatchLastChar(char ch, Boolean ignoreCase)
        {
            return (Key.Length > 0 && StringUtility.CharMatch(Key[Key.Length - 1], ch, ignoreCase));
        }
    }

    /// <summary>
    /// This is an array index portion of a FiniteGroup.  It is of the form [int(,int)]
    /// </summary>
    public class IndiceToken : FiniteToken
    {
        /// <summary>
        /// Gets the List of bounds for each index.
        /// </summary>
        public List<ArrayBounds> Bounds
        {
            get
            {
                return bounds;
            }
        }

        /// <summary>
        /// Gets or sets a Boolean that identifies that any number of items can be used to
        /// describe and array.  This occurs when a filter is of the form [], or [*].
        /// </summary>
        public Boolean AllIndices
        {
            get;
            set;
        }

        private readonly List<ArrayBounds> bounds = new List<ArrayBounds>();


        /// <summary>
        /// Creates a new instance of <see cref="IndiceToken"/> class.
        /// </summary>
        public IndiceToken()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="IndiceToken"/> class.
        /// </summary>
        /// <param name="indices">The string in [] corresponding to all the indices</param>
        public IndiceToken(string indices)
        {
            // Strips the surrounding brackets; "[]" matches any indices and leaves Bounds empty.
            indices = indices.Substring(1, indices.Length - 2);

            if (indices.Length == 0)
            {
                AllIndices = true;
                return;
            }
            
            // "[*]" also matches any index count, but still records one unlimited bound.
            AllIndices = (indices.Length == 1 && indices[0] == '*');

            foreach (string indStr in indices.Split(','))
            {
                string ind = indStr.Trim();
                ArrayBounds bound;

                // Range forms: "1-3" gives 1..3, "*-5" gives 0..5, and "2-*" gives 2 and up (High
                // -1).
                if (ind == "*")
                {
                    bound = new ArrayBounds(0, -1);
                }
                else if (ind.Contains("-"))
                {
                    string[] split = ind.Split('-');
                    split[0] = split[0].Trim();
                    split[1] = split[1].Trim();

                    int lower;
                    if (split[0] == "*")
                    {
                        lower = 0;
                    }
                    else
                    {
                        lower = Int32.Parse(split[0], System.Globalization.CultureInfo.InvariantCulture);
                    }

                    int upper;
                    if (split[1] == "*")
                    {
                        upper = -1;
                    }
                    else
                    {
                        upper = Int32.Parse(split[1], System.Globalization.CultureInfo.InvariantCulture);
                    }

                    if ((upper >= 0) && (lower > upper))
                    {
                        // A reversed range such as "5-2" is rejected, although ArrayBounds itself
                        // would reorder it.
                        throw new ArgumentException("Invalid array bounds string.");
                    }

                    bound = new ArrayBounds(lower, upper);
                }
                else
                {
                    // A bare number is an exact index; non-numeric text throws FormatException.
                    int val = Int32.Parse(ind, System.Globalization.CultureInfo.InvariantCulture);
                    bound = new ArrayBounds(val, val);
                }

                bounds.Add(bound);
            }
        }

        /// <summary>
        /// Checks to see if this token matches the front of a string.
        /// </summary>
        /// <param name="text">The text to check.</param>
        /// <param name="index">The starting location of the check.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>The index after the end of the match.</returns>
        public override Boolean Match(string text, ref int index, Boolean ignoreCase)
        {
            if (index < 0 || index >= text.Length)
            {
                return false;
            }

            // Text must hold '[' at index and a later ']'; on success index moves just past the
            // ']'.
            int end = text.IndexOf(']', index);
            if (text[index] != '[' || (end < 0))
            {
                return false;
            }

            string indiceStr = text.Substring(index + 1, end - index - 1);

            if (Parse(indiceStr))
            {
                index = end + 1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks to see if this token matches the end of a string.
        /// </summary>
        /// <param name="text">The text to check.</param>
        /// <param name="index">The ending index of the check.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>The index after the end of the match.</returns>
        public override Boolean MatchReverse(string text, ref int index, Boolean ignoreCase)
        {
            if (index < 0 || index >= text.Length)
            {
                return false;
            }

            // Text must hold ']' at index with a '[' before it; on success index moves to just
            // before the '['.
            int start = text.LastIndexOf('[', index);
            if (text[index] != ']' || (start < 0))
            {
                return false;
            }

            string indiceStr = text.Substring(start + 1, index - start - 1);

            if (Parse(indiceStr))
            {
                index = start - 1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Parses the bounds for the indexable items.  Spaces are trimmed.  The input should 
        /// be of the form int(, int)
        /// </summary>
        /// <param name="indiceStr">The bounds string.</param>
        /// <returns>True if the indices match this token.</returns>
        private Boolean Parse(string indiceStr)
        {
            string[] indices = indiceStr.Split(',');

            // The number of indices must equal the number of bounds unless AllIndices is set, so
            // "[1-3]" rejects "2,4".
            if (bounds.Count != indices.Length && !AllIndices)
            {
                return false;
            }

            try
            {
                for (int i = 0; i < indices.Length; i++)
                {
                    // Int32.Parse tolerates surrounding spaces. Each value must lie within its
                    // bound, with High below 0 meaning no upper limit; for example the bound 1..3
                    // accepts "2" and rejects "4".
                    int val = Int32.Parse(indices[i], System.Globalization.CultureInfo.InvariantCulture);

                    if (!AllIndices)
                    {
                        if (bounds[i].Low > val ||
                            ((bounds[i].High >= 0) && (bounds[i].High < val)))
                        {
                            return false;
                        }
                    }
                }
            }
            catch (FormatException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks to see if the given character is an indexing character.
        /// </summary>
        /// <param name="ch">The character to check.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>True if the character is an opening indexing bracket.
        /// Defaults to true.</returns>
        public override Boolean MatchFirstChar(char ch, Boolean ignoreCase)
        {
            return (ch == '[');
        }

        /// <summary>
        /// Checks to see if the given character is an indexing character.
        /// </summary>
        /// <param name="ch">The last character to check.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>True if the character is an closing indexing bracket.
        /// Defaults to true.</returns>
        public override Boolean MatchLastChar(char ch, Boolean ignoreCase)
        {
            return (ch == ']');
        }
    }

    /// <summary>
    /// This is a variable group in the according to filter nomenclature.  It represents any number of
    /// variable characters.  This class also performs some filter operations.
    /// </summary>
    public class VariableGroup
    {
        /// <summary>
        /// Gets or sets the relevant token - that is the last defined, finite token.
        /// </summary>
        public FiniteGroup RelevantToken
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the next variable group.
        /// </summary>
        public VariableGroup NextVariableGroup
        {
            get;
            set;
        }

        /// <summary>
        /// Creates a new instance of <see cref="VariableGroup"/> class.
        /// </summary>
        public VariableGroup()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="VariableGroup"/> class.
        /// </summary>
        /// <param name="filter">The variable group of the filter.</param>
        public VariableGroup(string filter)
        {
            int startInd;
            // Leading '*' characters are skipped. The literal up to the next '*' becomes
            // RelevantToken and the rest is parsed recursively, so "*ab*cd*" gives RelevantToken
            // "ab" with the next group "*cd*".
            for (startInd = 0; startInd < filter.Length && filter[startInd] == '*'; startInd++)
            {
            }

            int endInd;
            for (endInd = startInd; endInd < filter.Length; endInd++)
            {
                if (filter[endInd] == '*')
                {
                    break;
                }

                if (filter[endInd] == '[')
                {
                    int newInd = filter.IndexOf(']', endInd);
                    if (newInd >= endInd)
                    {
                        endInd = newInd;
                    }
                }
            }

            if (startInd < endInd)
            {
                RelevantToken = new FiniteGroup(filter.Substring(startInd, endInd - startInd));
            }
            else
            {
                RelevantToken = null;
            }

            if (endInd < filter.Length)
            {
                NextVariableGroup = new VariableGroup(filter.Substring(endInd));
            }
            else
            {
                NextVariableGroup = null;
            }
        }

        /// <summary>
        /// Checks to see if the filter is valid.
        /// </summary>
        /// <param name="text">The text to check.</param>
        /// <param name="startInd">The starting index of the check.</param>
        /// <param name="endInd">The ending index of the check.</param>
        /// <param name="ignoreCase">if true ignores case</param>
        /// <returns>True if this group matches the text.  If it is true where startInd can equal endInd.</returns>
        public Boolean Match(string text, int startInd, int endInd, Boolean ignoreCase)
        {
            if (RelevantToken != null)
            {
                Boolean fail = false;
                // Scans forward for the first position where RelevantToken matches, using the
                // first-character test to skip cheaply. On a match, startInd is left past the
                // consumed text for the next group.
                while (startInd < endInd)
                {
                    if (!RelevantToken.MatchFirstChar(text[startInd], ignoreCase))
                    {
                        startInd++;
                        continue;
                    }

                    fail = RelevantToken.Match(text, ref startInd, ignoreCase);
                    if (fail)
                    {
                        break;
                    }

                    startInd++;
                }

                if (fail && NextVariableGroup != null)
                {
                    fail = NextVariableGroup.Match(text, startInd, endInd, ignoreCase);
                }
                return fail;
            }
            
            // A group of only '*' characters matches anything, including an empty span.
            return true;
        }
    }

    /// <summary>
    /// This class represents the result of a filter operation.
    /// </summary>
    public class FilterResult
    {
        private bool m_match;
        private bool m_search;


        /// <summary>
        /// Creates a new instance of <see cref="FilterResult"/> class.
        /// </summary>
        public FilterResult()
        {
        }


        /// <summary>
        /// Creates a new instance of <see cref="FilterResult"/> class with the given match indicators
        /// </summary>
        /// <param name="match">Whether the text matches the filter.</param>
        /// <param name="search">All the test that this filter be tested against its child
        /// for better results.</param>
        public FilterResult(bool match, bool search)
        {
            Match = match;
            SearchChildren = search;
        }


        /// <summary>
        /// Combines two filter results.
        /// </summary>
        /// <param name="other">The other FilterResult.</param>
        public virtual void Combine(FilterResult other)
        {
            if (other != null)
            {
                // Combining ANDs both flags, so the result matches only if both results matched.
                Match = m_match && other.m_match;
                SearchChildren = m_search && other.m_search;
            }
        }


        /// <summary>
        /// Gets or sets whether the text matches the filter.
        /// </summary>
        public bool Match
        {
            get
            {
                return m_match;
            }
            set
            {
                m_match = value;
            }
        }

        /// <summary>
        /// Gets or sets whether all the test that this filter be tested against its child
        /// for better results.
        /// </summary>
        public bool SearchChildren
        {
            get
            {
                return m_search;
            }
            set
            {
                m_search = value;
            }
        }


    }

    /// <summary>
    /// This is a class that represents a array bounds.  Indexable items (such as arrays) are only
    /// allowed to have their index numbers within certain boundaries.
    /// </summary>
    public class ArrayBounds
    {
        private int m_low;
        /// <summary>
        /// High defaults to -1, meaning unlimited, so a default bound covers 0 and up.
        /// </summary>
        private int m_high = -1;

        /// <summary>
        /// Creates a new instance of <see cref="ArrayBounds"/> class.
        /// </summary>
        public ArrayBounds()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="ArrayBounds"/> class.
        /// </summary>
        /// <param name="val1">One bound for an index.</param>
        /// <param name="val2">Another bound for an index.</param>
        public ArrayBounds(int val1, int val2)
        {
            Set(val1, val2);
        }

        /// <summary>
        /// Sets the lower and upper bounds.  Upper bound &lt; 0 is unlimited.
        /// </summary>
        /// <param name="val1">One bound for an index.</param>
        /// <param name="val2">Another bound for an index.</param>
        public void Set(int val1, int val2)
        {
            // The argument order does not matter: Set(7, 2) gives 2..7. A single negative value
            // means unlimited, so Set(5, -1) gives 5 and up. Two negatives throw.
            if (val1 < 0 || val2 < 0)
            {
                m_low = Math.Max(val1, val2);
                m_high = -1;
                if (m_low < 0)
                {
                    throw new ArgumentException("Can't assign both array bounds to negative indices.");
                }
            }
            else
            {
                m_low = Math.Min(val1, val2);
                m_high = Math.Max(val1, val2);
            }
        }

        /// <summary>
        /// Gets the lower index bounds.
        /// </summary>
        public int Low
        {
            get
            {
                return m_low;
            }
        }

        /// <summary>
        /// Gets the upper index bounds.  Negative values indicate that the index bounds are unlimited.
        /// </summary>
        public int High
        {
            get
            {
                return m_high;
            }
        }
    }

    /// <summary>
    /// A class to represent the results of comparison a lesser collection of type T1
    /// to a grander collection of type T2 which includes all the elements of the lesser
    /// collection.
    /// </summary>
    /// <typeparam name="T1">Cardinal type (from lesser collection).</typeparam>
    /// <typeparam name="T2">Original type (from grander collection).</typeparam>
    public class CompareResults<T1, T2>
    {
        // Properties

        /// <summary>
        /// Gets an enumerator for the objects in collection1 that are the "same" in collection2.
        /// </summary>
        public IEnumerable<T1> Same { get; private set; }

        /// <summary>
        /// Gets an enumerator for the objects in collection1 that are missing from collection2.
        /// </summary>
        public IEnumerable<T1> Removed { get; private set; }

        /// <summary>
        /// Gets an enumerator for the objects in collection2 that are not found in collection1.
        /// </summary>
        public IEnumerable<T2> Added { get; private set; }


        /// <summary>
        /// Creates a new instance of <see cref="CompareResults{T1, T2}"/> class with the given collections
        /// </summary>
        /// <param name="s">Same items.</param>
        /// <param name="r">Removed items.</param>
        /// <param name="a">Added items.</param>
        public CompareResults(IEnumerable<T1> s, IEnumerable<T1> r, IEnumerable<T2> a)
        {
            // The sequences are stored as given and are not copied.
            Same = s;
            Removed = r;
            Added = a;
        }
    }


    /// <summary>
    /// A class to represent the indexed results of comparison a lesser collection of type T1
    /// to a grander collection of type T2 which includes all the elements of the lesser
    /// collection.  It also saves the index of the elements.  
    /// </summary>
    /// <typeparam name="T1">Cardinal type (from lesser collection).</typeparam>
    /// <typeparam name="T2">Original type (from grander collection).</typeparam>
    public class CompareIndexedResults<T1, T2>
    {
        // Properties

        /// <summary>
        /// Gets an enumerator for the objects in collection1 that are the "same" in collection2.
        /// It also contains the indices of those objects, defined by the location of the object
        /// in collection1.
        /// </summary>
        public IEnumerable<Pair<int, T1>> Same { get; private set; }

        /// <summary>
        /// Gets an enumerator for the objects in collection1 that are missing from collection2.
        /// </summary>
        public IEnumerable<T1> Removed { get; private set; }

        /// <summary>
        /// Gets an enumerator for the objects in collection2 that are not found in collection1.
        /// It also contains the indices of those objects, defined by the location of the object
        /// in collection2.
        /// </summary>
        public IEnumerable<Pair<int, T2>> Added { get; private set; }

        /// <summary>
        /// Creates a new instance of <see cref="CompareIndexedResults{T1, T2}"/> class with the given collections
        /// </summary>
        /// <param name="s">Same items.</param>
        /// <param name="r">Removed items.</param>
        /// <param name="a">Added items.</param>
        public CompareIndexedResults(IEnumerable<Pair<int, T1>> s, IEnumerable<T1> r, IEnumerable<Pair<int, T2>> a)
        {
            // The sequences are stored as given; the indices inside the pairs are whatever the
            // caller computed.
            Same = s;
            Removed = r;
            Added = a;
        }
    }
}
