/*
 * Drives CssParser by writing CSS text to a temporary file, since the parser reads from a path,
 * then parsing it and inspecting Document. Rules keep file order and hold typed attributes whose
 * Value is a double for sizes and a string otherwise.
 */
using System;
using System.IO;
using System.Linq;
using com.sap.nw.nwbc.util.CSSParser;
using Xunit;
using ValueType = com.sap.nw.nwbc.util.CSSParser.Attribute.ValueType;

namespace UiUtil.Tests
{
    public class CssParserTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file that each test overwrites; Dispose deletes it.
        /// </summary>
        private readonly string _file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(_file);
        }

        private CssDocument Parse(string css)
        {
            File.WriteAllText(_file, css);
            var parser = new CssParser(_file);
            parser.Parse();
            return parser.Document;
        }

        [Fact]
        public void ClassRulesComeInFileOrderWithTypedAttributes()
        {
            // Comments, including one holding braces, are skipped, and the body rule is absent
            // from Rules; only the two class selectors appear.
            var document = Parse(@"
/* header { comment } */
.sapBaseThemeType { background-image: url(Belize); }
body { color: #fff; }
.sapTitle {
    color: #1a2b3c; /* inline */
    font-size: 14px;
    opacity: 0.5;
    font-family: ""72"", Arial;
}");

            Assert.Equal(new[] { "sapBaseThemeType", "sapTitle" }, document.Rules.Select(r => r.Class));
            var title = document.Rules[1].Attributes;
            Assert.Equal(new[] { "color", "font-size", "opacity", "font-family" }, title.Select(a => a.Name));
            Assert.Equal(new[] { ValueType.Color, ValueType.Size, ValueType.Size, ValueType.Text }, title.Select(a => a.Type).ToArray());
            // 14px gives 14.0 with its unit dropped, and the bare 0.5 is a Size as well.
            Assert.Equal(14.0, title[1].Value);
            Assert.Equal(0.5, title[2].Value);
            // A font list keeps its quotes and comma exactly as written.
            Assert.Equal("\"72\", Arial", title[3].Value);
            Assert.Equal("Belize", document.Rules[0].Attributes.Single().Value);
        }

        [Fact]
        public void UrlArgumentsLoseTheirQuotesAndDataUrisStayWhole()
        {
            var attributes = Parse(@".a { background-image: url('img/logo.png'); border-image: url( ""https://host/x.png"" );
                background: url(data:image/png;base64,iVBORw0KGgo=); width: 20; }").Rules.Single().Attributes;

            // url arguments lose surrounding quotes and inner spaces, the data URI keeps its
            // semicolon and comma, and a bare 20 becomes the double 20.0.
            Assert.Equal(new object[] { "img/logo.png", "https://host/x.png", "data:image/png;base64,iVBORw0KGgo=", 20.0 }, attributes.Select(a => a.Value));
            Assert.All(attributes.Take(3), a => Assert.Equal(ValueType.Image, a.Type));
        }

        [Fact]
        public void ColoursAreRecognisedInTheirCssForms()
        {
            var attributes = Parse(".a { a: #abc; b: rgba(1, 2, 3, 0.5); c: rgb(1,2,3); d: transparent; e: #12345678; f: 12em; g: bold }").Rules.Single().Attributes;

            // Three- and eight-digit hex, rgb, rgba and transparent count as colours; 12em stays
            // Text, unlike px.
            Assert.Equal(new[] { ValueType.Color, ValueType.Color, ValueType.Color, ValueType.Color, ValueType.Color, ValueType.Text, ValueType.Text },
                attributes.Select(a => a.Type).ToArray());
        }

        [Fact]
        public void AFileThatCannotBeReadThrows()
        {
            Assert.Throws<FileNotFoundException>(() => new CssParser(_file + ".missing").Parse());
        }
    }
}
