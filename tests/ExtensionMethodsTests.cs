/*
 * Checks the extension methods on Node, Cookie, long and EventHandler. The shared Parent holds one
 * child per flag, one plain child and a null, so every FilterChildren case is checked against the
 * same list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using com.sap.nw.nwbc.model.node;
using com.sap.nw.nwbc.model.runtime;
using com.sap.nw.nwbc.uiutil.implementation;
using Xunit;

namespace UiUtil.Tests
{
    public class ExtensionMethodsTests
    {
        private static readonly Node Plain = new Node();
        private static readonly Node Hidden = new Node { IsHidden = true };
        private static readonly Node Rare = new Node { IsRarelyUsed = true };

        private static readonly Node Parent = new Node { Children = new List<Node> { Hidden, null, Plain, Rare } };

        [Fact]
        public async Task FilterChildrenWithNoFlagsKeepsEveryNonNullChildInOrder()
        {
            // The null child is dropped while the others keep their order.
            Assert.Equal(new[] { Hidden, Plain, Rare }, await Parent.FilterChildren(FilterFlags.None));
        }

        [Fact]
        public async Task EachFlagDropsItsOwnKindOfChild()
        {
            Assert.Equal(new[] { Plain, Rare }, await Parent.FilterChildren(FilterFlags.Hidden));
            Assert.Equal(new[] { Hidden, Plain }, await Parent.FilterChildren(FilterFlags.RarelyUsed));
            // Flags combine: Hidden plus RarelyUsed leaves only Plain.
            Assert.Equal(new[] { Plain }, await Parent.FilterChildren(FilterFlags.Hidden | FilterFlags.RarelyUsed));
        }

        [Fact]
        public async Task ANullParentOrNullChildrenGiveAnEmptyList()
        {
            // A null node and a node whose Children is null both give an empty list rather than
            // null or an exception.
            Assert.Empty(await ((Node)null).FilterChildren(FilterFlags.None));
            Assert.Empty(await new Node().FilterChildren(FilterFlags.None));
        }

        [Fact]
        public void IsNewWindowModeIsTrueOnlyForTheNewWindowModes()
        {
            foreach (LsapiNavMode mode in Enum.GetValues(typeof(LsapiNavMode)))
            {
                // Every LsapiNavMode except the default value counts as a new-window mode.
                Assert.Equal(mode != default(LsapiNavMode), new Node { NavigationMode = mode }.IsNewWindowMode());
            }
            Assert.False(((Node)null).IsNewWindowMode());
        }

        [Fact]
        public void CookieUrlTakesTheSchemeFromSecureAndTheHostFromTheUrlOrTheDomain()
        {
            var cookie = new Cookie("n", "v", "/app", "cookie.example") { Secure = true, Port = "\"8443\"" };

            // Secure picks https, the host and port come from the URL and the quoted Port, and the
            // path from the cookie, not the URL's /other.
            Assert.Equal("https://host.example:8443/app", cookie.Url("http://host.example/other"));
            // When the argument is no URI, the cookie's domain is the host, an empty path becomes
            // "/" and a non-secure cookie gives http.
            Assert.Equal("http://cookie.example/", new Cookie("n", "v", "", "cookie.example").Url("not a uri"));
        }

        [Fact]
        public void ToPrettySizePicksTheLargestUnitAboveOne()
        {
            Assert.Equal("512 B", 512L.ToPrettySize());
            Assert.Equal("1.5 KB", 1536L.ToPrettySize(1));
            Assert.Equal("3 MB", (3L << 20).ToPrettySize());
            Assert.Equal("2 GB", (2L << 30).ToPrettySize());
            Assert.Equal("5 TB", (5L << 40).ToPrettySize());
            // 1024 stays "1024 B" though it equals 1 KB, so a unit is picked only when the size is
            // above one of it.
            Assert.Equal("1024 B", 1024L.ToPrettySize());
        }

        [Fact]
        public void RaiseEventCallsTheHandlerAndToleratesNone()
        {
            object seen = null;
            EventHandler handler = (sender, e) => seen = sender;

            handler.RaiseEvent("source");
            ((EventHandler)null).RaiseEvent("source");

            Assert.Equal("source", seen);
        }
    }
}
