using System;
using System.Linq;

namespace SELLELIN.valreNo.EditModel.EvriRoUtils
{
    /// <summary>
    /// This class contains all information about a filter and does filter-specific stuff.
    /// </summary>
    public class Filter
    {
        /// <summary>
        /// Gets or sets the starting group.  Start = null if there is no starting group.
        /// </summary>
        public FiniteGroup Start
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the middle group.  Middle = null if there is no middle group.
        /// </summary>
        public VariableGroup Middle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ending group.  End = null if there is no ending group.
        /// </summary>
        public FiniteGroup End
        {
            get;
            set;
        }

        /// <summary>
        /// Creates a new instance of <see cref="Filter"/> class.
        /// </summary>
        public Filter()
        {
        }

        /// <summary>
        /// Creates a new filter from text.
        /// </summary>
        /// <param name="filter">The text which defines the filter.</param>
        public Filter(string filter)
        {
            try
            {
                //Start
                int index;
                // Start runs up to the first '*', skipping over brackets so a '*' inside "[*]"
                // does not end it. For example "A[*]*B" gives Start "A[*]", Middle "*" and End
                // "B".
                for (index = 0; index < filter.Length; index++)
                {
                    if (filter[index] == '*')
                    {
                        break;
                    }

                    if (filter[index] == '[')
                    {
                        int endInd = filter.IndexOf(']', index);
                        if (endInd >= index)
                        {
                            index = endInd;
                        }
                    }
                }

                if (index > 0)
                {
                    Start = new FiniteGroup(filter.Substring(0, index));
                }
                else
                {
                    Start = null;
                }

                //Middle + End
                if (index < filter.Length)
                {
                    int endInd;
                    // The scan goes backwards, jumping over bracketed indices, to find the last
                    // '*'; the text after it becomes End.
                    for (endInd = filter.Length - 1; endInd > index; endInd--)
                    {
                        if (filter[endInd] == '*')
                        {
                            break;
                        }

                        if (filter[endInd] == ']')
                        {
                            int newInd = filter.LastIndexOf('[', endInd);
                            if (newInd >= index)
                            {
                                endInd = newInd;
                            }
                        }
                    }

                    if (endInd < filter.Length - 1)
                    {
                        End = new FiniteGroup(filter.Substring(endInd + 1));
                    }
                    else
                    {
                        End = null;
                    }

                    Middle = new VariableGroup(filter.Substring(index, endInd - index + 1));
                }

            }
            catch (FormatException)
            {
            }
        }

        /// <summary>
        /// Checks to see if the difference between an item and a filter.
        /// </summary>
        /// <param name="text">The item that is possibly different then the filter.</param>
        /// <param name="ignoreCase">if true ignores case.</param>
        /// <returns>The amount in tolerance, the length of the filter, or 0 for exact
        /// an empty filter returns 0, 0</returns>
        public FilterResult DoFilter(string text, Boolean ignoreCase)
        {
            int startInd = 0;
            // Start consumes from the left and End from the right; Middle must then match what
            // lies between them.
            int endInd = text.Length - 1;

            if (Start != null && !Start.Match(text, ref startInd, ignoreCase))
            {
                // When Start fails, children are not searched; when End or Middle fails,
                // SearchChildren is set.
                return new FilterResult(false, false);
            }
            
            if (End != null && !End.MatchReverse(text, ref endInd, ignoreCase))
            {
                return new FilterResult(false, true);
            }

            if (Middle != null)
            {
                if (!Middle.Match(text, startInd, endInd, ignoreCase))
                {
                    return new FilterResult(false, true);
                }
                else
                {
                    return new FilterResult(true, false);
                }
            }
            else
            {
                // With no Middle, the text matches only when Start has used it up completely.
                if (startInd >= text.Length)
                {
                    return new FilterResult(true, false);
                }
                else
                {
                    return new FilterResult(false, false);
                }
            }
        }


    }
}
