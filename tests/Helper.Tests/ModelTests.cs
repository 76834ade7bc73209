/*
 * Checks PlatformApi's model helpers: null strings turned into empty ones, decimal text trimmed,
 * properties copied by name between types, and regex matches mapped into objects by a rule string.
 * Rule entries, split by '|', read as property~group~flag~format. Flag-1 values feed the MD5
 * KeysCode, and the format wraps the value.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Net.Helper;
using Xunit;

namespace Helper.Tests {

    public class Person {

        public string Name { get; set; }

        public string City { get; set; }

        public int Age { get; set; }

        public string Fixed { get { return null; } }
    }

    public class Card {

        public string Name { get; set; }

        public int Age { get; set; }

        public string Other { get; set; }
    }

    public class Row {

        public string Name { get; set; }

        public string Value { get; set; }

        public string Url { get; set; }

        public string KeysCode { get; set; }
    }

    public class ModelTests {

        /// <summary>
        /// Only the null string changes: Name becomes "" while City, Age and the read-only Fixed
        /// keep their values.
        /// </summary>
        private static void AssertEmptied(Person p) {
            Assert.Equal("", p.Name);
            Assert.Equal("x", p.City);
            Assert.Equal(3, p.Age);
            Assert.Null(p.Fixed);
        }

        [Fact]
        public void NullStringsBecomeEmptyInModelsListsAndDictionaries() {
            AssertEmptied(PlatformApi.ConvertNullToEmpty(new Person { City = "x", Age = 3 }));
            AssertEmptied(PlatformApi.ConvertNullToEmptyInList(new List<Person> { new Person { City = "x", Age = 3 } })[0]);
            AssertEmptied(PlatformApi.ConvertNullToEmptyInDic(new Dictionary<int, Person> { { 5, new Person { City = "x", Age = 3 } } })[5]);
            Assert.Equal("", PlatformApi.ConvertObjectNullToStringEmpty(null));
            Assert.Equal("4", PlatformApi.ConvertObjectNullToStringEmpty(4));
        }

        [Theory]
        [InlineData("12.50", "12.5")]
        [InlineData("1200", "1200")]
        [InlineData(null, "")]
        public void DecimalTextLosesTrailingZeros(string text, string expected) {
            // Only zeros after the decimal point are dropped: 12.50 gives 12.5 but 1200 keeps its
            // zeros, and null gives empty text.
            Assert.Equal(expected, PlatformApi.ConvertObjectDecimalToFormat(text));
        }

        [Fact]
        public void ModelIsCopiedIntoAnotherTypeByName() {
            Card card = PlatformApi.ConvertModelToModel<Card, Person>(new Person { City = "x", Age = 3 });
            // Person.Name was null, so the copy yields empty text; Other has no Person counterpart
            // and keeps its default.
            Assert.Equal("", card.Name);
            Assert.Equal(3, card.Age);
            Assert.Null(card.Other);
        }

        [Fact]
        public void MatchFillsModelWithFormatAndMd5Key() {
            Match match = Regex.Match("a=1;", @"(\w)=(\d);");
            Row row = PlatformApi.ConvertToModel<Row>(match, "Name~1~1|Value~2~0~[{0}]");
            Assert.Equal("a", row.Name);
            Assert.Equal("[1]", row.Value);
            // Only Name has flag 1, so the key is the MD5 of "a", the same value the stream hash
            // test expects for "a".
            Assert.Equal("0cc175b9c0f1b6a831c399e269772661", row.KeysCode);
        }

        [Fact]
        public void RepeatedNameIsOnlyAFallbackAndEachRowHasItsOwnKey() {
            MatchCollection matchs = Regex.Matches("a=1x;b=2;", @"(\w)=(\d)(x)?;");
            List<Row> rows = PlatformApi.ConvertToModelList<Row>(matchs, "Name~3|Name~1|Value~2~1|Other~1~1");
            // Group 3 captured "x" in the first match, so the later Name~1 entry does not apply;
            // in the second match group 3 is empty and Name falls back to group 1, "b".
            Assert.Equal("x", rows[0].Name);
            Assert.Equal("b", rows[1].Name);
            Assert.Equal("2", rows[1].Value);
            // MD5 of "1a" and of "2b": the Value, then the unmapped flag-1 entry.
            Assert.Equal("efaa153b0f682ae5170a3184fa0df28c", rows[0].KeysCode);
            Assert.Equal("f8bc2fbe2c937ea5b5e8839cbea69491", rows[1].KeysCode);
        }

        [Fact]
        public void PrefixOverloadFormatsWithPrefixAndValue() {
            MatchCollection matchs = Regex.Matches("a=1;", @"(\w)=(\d);");
            // Here {0} is the prefix passed in and {1} is the group 1 value.
            List<Row> rows = PlatformApi.ConvertToModelList<Row>("http://city", matchs, "Url~1~0~{0}/{1}.html");
            Assert.Equal("http://city/a.html", rows[0].Url);
        }
    }

}
