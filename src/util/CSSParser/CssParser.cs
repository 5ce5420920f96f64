/*
 * Parse strips comments, then walks the text brace by brace: the text before each '{' is the
 * selector and FindClose finds the matching '}'. A class rule's body is cut into declarations by
 * SplitDeclarations, and CreateAttribute types each one, trying url, then size, then colour, and
 * falling back to text. The finished rules land in Document only once the whole file has been
 * read.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using com.sap.nw.nwbc.util.trace;

namespace com.sap.nw.nwbc.util.CSSParser
{
    /// <summary>
    /// Reads the class rules of a CSS file, ".name { property: value; ... }", and types each value:
    /// url(...) is an Image, #hex, rgb(), rgba() and transparent are Colors, a number with or
    /// without px is a Size, anything else Text. Comments and rules of other selectors are skipped.
    /// </summary>
    public class CssParser
    {
        /// <summary>
        /// Non-greedy and Singleline, so each comment is removed even across lines; doing this
        /// first keeps braces and semicolons inside comments out of the scan.
        /// </summary>
        private static readonly Regex Comment = new Regex(@"/\*.*?\*/", RegexOptions.Singleline);
        /// <summary>
        /// Group 1 takes an optional quote and \1 demands the same one at the end; group 2 is the
        /// argument, so url('a.png') gives a.png.
        /// </summary>
        private static readonly Regex Url = new Regex(@"^url\(\s*(['""]?)(.*?)\1\s*\)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        /// <summary>
        /// Accepts "12", "12.", ".5" and "-3px"; group 1 is the number without its unit.
        /// </summary>
        private static readonly Regex Size = new Regex(@"^([-+]?(\d+\.?\d*|\.\d+))(px)?$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Group 5, the alpha, is present only in the four-argument form.
        /// </summary>
        private static readonly Regex Rgb = new Regex(@"^rgba?\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*(,\s*([\d.]+)\s*)?\)$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Only 3, 6 or 8 digits match, so a 4-digit "#abcd" stays Text.
        /// </summary>
        private static readonly Regex Hex = new Regex(@"^#([0-9a-f]{3}|[0-9a-f]{6}|[0-9a-f]{8})$", RegexOptions.IgnoreCase);

        private readonly string _cssFileName;

        public CssParser(string cssFileName)
        {
            _cssFileName = cssFileName;
        }

        /// <summary>
        /// Null until Parse completes, and replaced by each call to Parse.
        /// </summary>
        public CssDocument Document { get; private set; }

        /// <summary>
        /// Reads the file; an unreadable file throws its IO exception.
        /// </summary>
        public void Parse()
        {
            using(new Footprint(null, "file=", _cssFileName))
            {
                var text = Comment.Replace(File.ReadAllText(_cssFileName), "");
                var document = new CssDocument();
                var position = 0;
                int open;
                while((open = text.IndexOf('{', position)) >= 0)
                {
                    // position sits just past the previous closing brace, so the selector is only
                    // the text between two rules.
                    var selector = text.Substring(position, open - position).Trim();
                    // With no matching brace, close is the text's length, and the body runs to the
                    // end of the text.
                    var close = FindClose(text, open);
                    var body = text.Substring(open + 1, Math.Max(close - open - 1, 0));
                    // Clamped so that IndexOf always gets a start index within the text.
                    position = Math.Min(close + 1, text.Length);

                    // Rules of other selectors, with anything nested in them, are skipped whole,
                    // since FindClose jumped past their inner braces.
                    if(selector.StartsWith("."))
                    {
                        var rule = new CssRule(selector.Substring(1).Trim());
                        foreach(var declaration in SplitDeclarations(body))
                        {
                            var colon = declaration.IndexOf(':');
                            // The split is at the first colon, so a value may itself contain
                            // colons; a piece with no name before a colon is dropped.
                            if(colon > 0)
                            {
                                rule.Attributes.Add(CreateAttribute(declaration.Substring(0, colon).Trim(), declaration.Substring(colon + 1).Trim()));
                            }
                        }
                        document.Rules.Add(rule);
                    }
                }
                // Assigned only after the loop, so a read error leaves the previous Document in
                // place.
                Document = document;
            }
        }

        /// <summary>
        /// Index of the brace that closes the one at open, or the text's length when none does.
        /// </summary>
        private static int FindClose(string text, int open)
        {
            var depth = 0;
            // depth turns 1 at the brace at open and drops back to 0 at its partner; for "{a{b}c}"
            // that is the last brace.
            for(var i = open; i < text.Length; i++)
            {
                if(text[i] == '{')
                {
                    depth++;
                }
                else if(text[i] == '}' && --depth == 0)
                {
                    return i;
                }
            }
            return text.Length;
        }

        /// <summary>
        /// Splits at semicolons outside quotes and parentheses, so "url(data:image/png;base64,...)"
        /// stays whole.
        /// </summary>
        private static string[] SplitDeclarations(string body)
        {
            var parts = new StringBuilder();
            var depth = 0;
            var quote = '\0';
            foreach(var c in body)
            {
                if(quote != '\0')
                {
                    // Inside quotes only the same quote character ends them; parentheses and
                    // semicolons there are kept as text.
                    quote = c == quote ? '\0' : quote;
                }
                else if(c == '"' || c == '\'')
                {
                    quote = c;
                }
                else if(c == '(' || c == ')')
                {
                    depth += c == '(' ? 1 : -1;
                }
                // Semicolons that are outside quotes and parentheses become '\n' and are then
                // split on.
                parts.Append(c == ';' && quote == '\0' && depth == 0 ? '\n' : c);
            }
            // Empty pieces such as the one after a trailing ';' are dropped; pieces holding only
            // spaces fail the colon test later.
            return parts.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static Attribute CreateAttribute(string name, string value)
        {
            // Size is tried before colour, and a hex colour begins with '#', so a plain "0" is a
            // Size and never a colour.
            var match = Url.Match(value);
            if(match.Success)
            {
                return new Attribute(name, Attribute.ValueType.Image, match.Groups[2].Value.Trim());
            }
            match = Size.Match(value);
            if(match.Success)
            {
                // Invariant culture reads "1.5" the same under any locale; "12px" gives 12.0.
                return new Attribute(name, Attribute.ValueType.Size, double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture));
            }
            uint argb;
            if(TryParseColor(value, out argb))
            {
                // Stored as a uint; Attribute turns it into a Color only when Value is read.
                return new Attribute(name, Attribute.ValueType.Color, argb);
            }
            return new Attribute(name, Attribute.ValueType.Text, value);
        }

        /// <summary>
        /// #rgb, #rrggbb, #rrggbbaa, rgb(r, g, b), rgba(r, g, b, a) with a from 0 to 1, and
        /// transparent, as ARGB.
        /// </summary>
        private static bool TryParseColor(string value, out uint argb)
        {
            argb = 0;
            var match = Hex.Match(value);
            if(match.Success)
            {
                var hex = match.Groups[1].Value;
                if(hex.Length == 3)
                {
                    // Each digit is doubled: "f0a" becomes "ff00aa".
                    hex = new string(new[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
                }
                var rgb = uint.Parse(hex.Substring(0, 6), NumberStyles.HexNumber);
                // In the 8-digit form the last pair is alpha: "#11223380" gives 0x80112233.
                var alpha = hex.Length == 8 ? uint.Parse(hex.Substring(6), NumberStyles.HexNumber) : 0xFF;
                argb = alpha << 24 | rgb;
                return true;
            }
            match = Rgb.Match(value);
            if(match.Success)
            {
                // Alpha is scaled by 255 and truncated, so 0.5 gives 127 (0x7F).
                var alpha = match.Groups[5].Success ? double.Parse(match.Groups[5].Value, CultureInfo.InvariantCulture) : 1.0;
                // rgb(255, 0, 128) gives 0xFFFF0080.
                argb = (uint)(alpha * 255) << 24 | Channel(match, 1) << 16 | Channel(match, 2) << 8 | Channel(match, 3);
                return true;
            }
            if(value.Equals("transparent", StringComparison.OrdinalIgnoreCase))
            {
                // Alpha 0 with white channels.
                argb = 0x00FFFFFF;
                return true;
            }
            return false;
        }

        private static uint Channel(Match match, int group)
        {
            // Channels above 255 are clamped, so 300 reads as 255.
            return Math.Min(uint.Parse(match.Groups[group].Value, CultureInfo.InvariantCulture), 255);
        }
    }
}
