/*
 * Looks up icon font glyphs by string key, so a stored icon name can become a FontIcon member.
 * Several keys differ from the member names ("coins" gives Money, "medal" gives Batch, "3people"
 * gives ThreePeople), so callers must use these keys, not member names.
 */
using System.Collections.Generic;

namespace com.sap.nw.nwbc.uiutil.implementation.FontIcons {
	class FontIconMapping
	{
        /// <summary>
        /// The default comparer is ordinal and case-sensitive, so "tools" finds FontIcon.Tools but
        /// "Tools" does not; the indexer throws KeyNotFoundException on a missing key, while
        /// TryGetValue returns false. Each of the 32 keys maps to a different member. Adding a key
        /// twice makes the initializer's Add throw ArgumentException when the class is first used.
        /// </summary>
        public static IDictionary<string, FontIcon> Mapping = new Dictionary<string, FontIcon>(){
            {"workcenter", FontIcon.Workcenter},
            {"tools", FontIcon.Tools},
            {"vectorgraphicfile", FontIcon.Vectorgraphic},
            {"documents", FontIcon.Documents},
            {"portraitform", FontIcon.PortraitForm},
            {"phone", FontIcon.Phone},
            {"person", FontIcon.Person},
            {"pencil", FontIcon.Pencil},
            {"coins", FontIcon.Money},
            {"gantt", FontIcon.Gantt},
            {"displaymonitor", FontIcon.Display},
            {"company", FontIcon.Company},
            {"clock", FontIcon.Clock},
            {"goods", FontIcon.Goods},
            {"medal", FontIcon.Batch},
            {"forklift", FontIcon.Forklift},
            {"abacus", FontIcon.Abacus},
            {"clipboard", FontIcon.Clipboard},
            {"chart", FontIcon.Chart},
            {"calendar", FontIcon.Calendar},
            {"calculator", FontIcon.Calculator},
            {"3people", FontIcon.ThreePeople},
            {"folderfile", FontIcon.Folder},
            {"application", FontIcon.Application},
            {"newtab", FontIcon.Newtab},
            {"index", FontIcon.Index},
            {"ringbinder", FontIcon.Ringbinder},
            {"shelf", FontIcon.Shelf},
            {"catalogue", FontIcon.Catalogue},
            {"airplane", FontIcon.Airplane},
            {"moneybills", FontIcon.Moneybills},
            {"arrows", FontIcon.Arrows}
        };
	}
}
