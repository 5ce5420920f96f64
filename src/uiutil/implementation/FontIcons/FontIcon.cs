/*
 * Names the glyphs of an icon font by their character codes, grouped by where they are used;
 * FontIconMapping turns string keys into some of these members. Every value lies in the Unicode
 * Private Use Area (0xE000 to 0xF8FF), which has no standard glyphs, so the intended picture
 * appears only when the character is drawn with a font that defines those code points.
 */
namespace com.sap.nw.nwbc.uiutil.implementation.FontIcons
{
    /// <summary>
    /// Casting a member to char gives the character to render, for example (char)FontIcon.Close is
    /// U+E03E.
    /// </summary>
    public enum FontIcon
    {
        // Template
        Menu = 0xE0DA,
        Menu2 = 0xE1DE,
        Favorite = 0xE065,
        Add = 0xE058,
        Overflow = 0xE1F2,
        ScreenSplitOne = 0xE23F,
        LeftArrow = 0xE1EB,
        RightArrow = 0xE0E3,
        Play = 0xE7AB,
        Record = 0xE7AC,
        Personas = 0xE269,
        Close = 0xE03E,
        PushpinOff = 0xE0A0,
        PushpinOn = 0xE09F,
        Locked = 0xE7D9,
        Unlocked = 0xE7DA,
        Minimize = 0xE7F5,
        Maximize = 0xE1D7,
        Search = 0xE00D,
        MenuRightArrow = 0xE066,
        AddFavorite = 0xE057,
        Refresh = 0xE00A,
        ExpandedVertical = 0xE1E2,
        CollapsedVertical = 0xE1E1,
        TableView = 0xE0BA,


        // UI5 
        SeparatorGripVertical = 0xEB7D,
        SeparatorGripHorizontal = 0xEB7E,

        // NWBC
        Workcenter = 0xE1B3,
        Restore = 0xE86E,
        Sidepanel = 0xE433,
        Down = 0xE936,
        Up = 0xE96F,
        
        // icon picker categories / icons
        Group = 0xE05D,
        Index = 0xE0F4,
        ThreePeople = 0xE064,
        Tools = 0xE002,
        Clock = 0xE02D,
        Money = 0xE0D6,
        Person = 0xE0CA,
        Phone = 0xE018,
        Pencil = 0xE038,
        Company = 0xE078,
        Clipboard = 0xE009,
        Chart = 0xE015,
        Calendar = 0xE046,
        Calculator = 0xE13B,
        Folder = 0xE08E,
        Airplane = 0xE075,
        Batch = 0xE19C,
        PortraitForm = 0xE08C,
        Gantt = 0xE02F,
        Newtab = 0xE0E6,
        Application = 0xE40F,
        Shelf = 0xE1E5,
        Abacus = 0xE39E,
        Catalogue = 0xE085,
        Documents = 0xE222,
        Display = 0xE027,
        Forklift = 0xE609,
        Goods = 0xE75A,
        Moneybills = 0xE020,
        Vectorgraphic = 0xE4F9,
        Arrows = 0xE047,
        Ringbinder = 0xE577,
        /// <summary>
        /// OpenFolder, like Group, has no key in FontIconMapping, so it cannot be reached by name
        /// there.
        /// </summary>
        OpenFolder = 0xE549,

        Check = 0xE05B,

        Error = 0xE940,
        Information = 0xE250,
        Question = 0xE251,
        Warning = 0xEB84,
        Success = 0xEAB6,

        Appearance = 0xE145,
        Accessibility = 0xE55B,
        Logon = 0xE155,
        Browser = 0xE091,
        EasyAccess = 0xE974,
        Other = 0xE42D,
        Support = 0xE000,
        DataPrivacy = 0xE13C,
        Import = 0xE24C,
        /// <summary>
        /// DefaultStar has the same value as Favorite, 0xE065, so the two compare equal and
        /// Enum.ToString or Enum.GetName on that value may return either name.
        /// </summary>
        DefaultStar = 0xE065,
        ServiceTemplate = 0xE978
    }
}
