/*
 * Tests string helpers, input validators and collection tools. The string tests cover number-aware
 * sorting, unique-name generation and splitting. The validator tests expect null or true for good
 * input, and a message or false otherwise. The collection tests diff two arrays, follow a base
 * list's changes through a flattened view of child lists, and check range overlap.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using SELLELIN.Tools;
using SELLELIN.Tools.Strings;
using SELLELIN.Tools.ValidationRules;
using SELLELIN.Tools.Validators;
using Xunit;

namespace Program.Tests.Sellelin
{
    public class StringUtilityTests
    {
        [Fact]
        public void NumericComparerOrdersNumbersByValue()
        {
            var names = new List<string> { "Map10", "map2", "Map1", "Adapter" };
            // Digits compare by value and case is ignored, so map2 sorts between Map1 and Map10
            // because 2 < 10.
            names.Sort(StringUtility.NumericComparer);

            Assert.Equal(new[] { "Adapter", "Map1", "map2", "Map10" }, names);
            // With the flag false, "a" sorts after "B". That matches ordinal order, where 'a' is
            // 97 and 'B' is 66.
            Assert.True(StringUtility.CompareNumericStrings("a", "B", false) > 0);
        }

        [Fact]
        public void GetUniqueNameKeepsAFreeNameAndNumbersATakenOne()
        {
            var used = new HashSet<string> { "Project", "Project1", "Dev1" };

            Assert.Equal("Trigger", StringUtility.GetUniqueName("Trigger", used.Contains));
            // When a taken name ends in a number, that number is raised, giving Project2 rather
            // than Project11.
            Assert.Equal("Project2", StringUtility.GetUniqueName("Project1", used.Contains));
            // Dev itself is free, yet a number is still added, starting at 1 and skipping the
            // taken Dev1.
            Assert.Equal("Dev2", StringUtility.GetUniqueNameAddNumeric("Dev", used.Contains));
        }

        [Fact]
        public void PathsAndListsAreSplit()
        {
            var names = StringUtility.SplitLast("\\P\\S\\E", "\\");
            Assert.Equal("\\P\\S", names.First);
            Assert.Equal("E", names.Second);
            // Both backslash and forward slash count as separators.
            Assert.Equal("cert.pem", StringUtility.GetFileNameFromPath("C:\\keys/cert.pem"));
            // Spaces are trimmed and the empty entry after the trailing ';' is dropped.
            Assert.Equal("[\"a@x.com\",\"b@y.com\"]", StringUtility.FormatJSONArrayFromString("a@x.com; b@y.com;", ';'));
            Assert.True(StringUtility.Contains("Error in MAP", "map", false));
            // With the flag true, the match is case-sensitive.
            Assert.False(StringUtility.Contains("Error in MAP", "map", true));
        }
    }

    public class ValidatorTests
    {
        [Fact]
        public void IPValidatorAcceptsFourPartsInRange()
        {
            Assert.Null(IPValidator.Validate("127.0.0.1"));
            Assert.True(IPValidator.IsValid("10.1.2.3"));
            // Three parts are rejected, and so is a part above 255 in the next line.
            Assert.NotNull(IPValidator.Validate("10.1.2"));
            Assert.NotNull(new IPValidator().Validate("10.1.2.256", CultureInfo.InvariantCulture));
        }

        [Fact]
        public void IsIPIsFalseForAPartTooLargeForInt()
        {
            // 99999999999 does not fit an int, and the expected result is false rather than an
            // exception.
            Assert.False("10.1.2.99999999999".IsIP());
            Assert.True("10.1.2.3".IsIP());
        }

        [Fact]
        public void IntValidatorChecksBoundsAndBlank()
        {
            // Both bounds are inclusive, and true lets blank text pass, while the parameterless
            // constructor rejects it.
            var validator = new IntValidator(0, 255, true);
            string msg;

            Assert.True(validator.Validate("255", out msg, CultureInfo.InvariantCulture));
            Assert.False(validator.Validate("256", out msg, CultureInfo.InvariantCulture));
            Assert.False(validator.Validate("x", out msg, CultureInfo.InvariantCulture));
            Assert.Null(validator.Validate("", CultureInfo.InvariantCulture));
            Assert.NotNull(new IntValidator().Validate("", CultureInfo.InvariantCulture));
        }

        [Fact]
        public void HostNameAndRegexValidatorsRejectBadText()
        {
            Assert.Null(HostNameValidator.Validate("appliance-1.local"));
            Assert.Equal("Host Name cannot contain spaces.", HostNameValidator.Validate("my host"));

            var regex = new RegexValidator("^[A-Z]+$") { ErrorMessage = "Upper case only", Required = true };
            Assert.Null(regex.Validate("ABC", CultureInfo.InvariantCulture));
            Assert.Equal("Upper case only", regex.Validate("abc", CultureInfo.InvariantCulture));
        }
    }

    public class CollectionToolsTests
    {
        class Node
        {
            public ObservableCollection<string> Items { get; set; }
        }

        [Fact]
        public void CompareMatchesValueTypesAndNullItemsCompare()
        {
            // Same holds items found in both arrays, Removed holds items only in the first, and
            // Added holds items only in the second.
            var result = new[] { 1, 2 }.Compare(new[] { 2, 3 }, (a, b) => a == b);

            Assert.Equal(new[] { 2 }, result.Same);
            Assert.Equal(new[] { 1 }, result.Removed);
            Assert.Equal(new[] { 3 }, result.Added);
            // Same is false here because the selected values null and "a" differ. SameItems must
            // cope with null elements.
            Assert.False(new[] { null, "a" }.Same(s => s));
            Assert.True(new[] { null, "a" }.SameItems(new[] { null, "a" }));
        }

        [Fact]
        public void HierarchicalListsFollowInsertAndClearOfTheBaseList()
        {
            var nodes = new ObservableCollection<Node>
            {
                new Node(),
                new Node { Items = new ObservableCollection<string> { "b" } }
            };
            // The view joins each node's Items in base-list order, and the first node's null Items
            // adds nothing.
            var lists = new HierarchicalCompObsCol<string>("Items") { BaseList = nodes };

            // Inserting at index 1 puts c before b, so the view keeps the base list's order.
            nodes.Insert(1, new Node { Items = new ObservableCollection<string> { "c" } });
            Assert.Equal(new[] { "c", "b" }, lists);

            nodes.Clear();
            Assert.Empty(lists);
        }

        [Fact]
        public void RangeCoveringAnotherIntersectsIt()
        {
            // A range inside another counts as intersecting, while ranges ending at 10 and
            // starting at 11 share nothing.
            Assert.True(new NumericRange(5, 10).Intersects(new NumericRange(0, 20)));
            Assert.False(new NumericRange(5, 10).Intersects(new NumericRange(11, 20)));
        }
    }
}
