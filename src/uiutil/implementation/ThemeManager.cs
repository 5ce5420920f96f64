/*
 * Keeps one shared registry of UI themes and applies the active one to the WPF application by
 * swapping merged resource dictionaries in Application.Current.Resources. The private constructor
 * builds the built-in themes and registers each under an upper-cased id and under lower-case
 * "sap_" external names. It then loads skin, styles and tab icons, and renders every icon into a
 * base64 PNG cache. SwitchTheme changes the current theme and reloads styles and skin; LoadSkin
 * overlays a backend theme's parameters, raises ThemeChanged and then re-renders the icons.
 * ParseCustomTheme turns a backend theme's CSS into one shared parameter set and a base theme, and
 * ApplyBackendTheme later writes that set over the matching application resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using com.sap.nw.nwbc.model.api.user;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.trace;
using System.Windows.Interop;
using com.sap.nw.nwbc.uiutil.implementation.FontIcons;
using com.sap.nw.nwbc.util.cache;
using com.sap.nw.nwbc.translation.api;
using com.sap.nw.nwbc.uiutil.api;
using com.sap.nw.nwbc.util.CSSParser;
using com.sap.nw.nwbc.config;
using System.Globalization;
using com.sap.nw.nwbc.model.api.runtime;
using Attribute = com.sap.nw.nwbc.util.CSSParser.Attribute;

namespace com.sap.nw.nwbc.uiutil.implementation
{
    /// <summary>
    /// ThemeManager manages the current theme and switches to themes.
    /// </summary>
    internal class ThemeManager
    {
        /// <summary>
        /// Canvas ID for the Corbu theme.
        /// </summary>
        internal const string CanvasCorbu = "CORBU";

        /// <summary>
        /// Canvas ID for the High Contrast Black theme.
        /// </summary>
        internal const string CanvasHCB = "HCB";

        /// <summary>
        /// Canvas ID for the Blue Crystal theme.
        /// </summary>
        internal const string CanvasBlueCrystal = "BLUE_CRYSTAL";

        /// <summary>
        /// Canvas ID for Belize theme.
        /// </summary>
        internal const string CanvasBelize = "BELIZE";

        /// <summary>
        /// Canvas ID for BelizeHcb theme.
        /// </summary>
        internal const string CanvasBelizeHcb = "BELIZE_HCB";

        /// <summary>
        /// Canvas ID for BelizeHcw theme.
        /// </summary>
        internal const string CanvasBelizeHcw = "BELIZE_HCW";

        /// <summary>
        /// Canvas ID for SAP_HCB theme.
        /// </summary>
        internal const string CanvasSapHcb = "SAP_HCB";

        /// <summary>
        /// Canvas ID for SAP_HCW theme.
        /// </summary>
        internal const string CanvasSapHcw = "SAP_HCW";

        /// <summary>
        /// Canvas ID for Quartz Light theme.
        /// </summary>
        internal const string CanvasQuartzLight = "QUARTZ_LIGHT";

        /// <summary>
        /// Canvas ID for Quartz Dark theme.
        /// </summary>
        internal const string CanvasQuartzDark = "QUARTZ_DARK";

        /// <summary>
        /// Name of index icon to use.
        /// </summary>
        internal const string IndexIconName = "index16x16";

        /// <summary>
        /// Name of new tab icon to use.
        /// </summary>
        internal const string NewTabIconName = "newtab16x16";

        /// <summary>
        /// Name of application icon to use.
        /// </summary>
        internal const string ApplicationTabIconName = "application16x16";

        /// <summary>
        /// Name of folderfile icon to use.
        /// </summary>
        internal const string FolderFileTabIconName = "folderfile16x16";

        /// <summary>
        /// Name of workcenter icon to use.
        /// </summary>
        internal const string WorkcenterTabIconName = "workcenter16x16";

        /// <summary>
        /// Name of index icon to use.
        /// </summary>
        internal const string IndexPictogramName = "index48x48";

        /// <summary>
        /// Name of new tab icon to use.
        /// </summary>
        internal const string NewTabPictogramName = "newtab48x48";

        /// <summary>
        /// Name of application icon to use.
        /// </summary>
        internal const string ApplicationPictogramName = "application48x48";

        /// <summary>
        /// Name of folderfile icon to use.
        /// </summary>
        internal const string FolderFilePictogramName = "folderfile48x48";

        /// <summary>
        /// Name of workcenter icon to use.
        /// </summary>
        internal const string WorkcenterPictogramName = "workcenter48x48";

        /// <summary>
        /// Use All Themes mode - created from URL Parameter Useall=X or useThemes= ALL
        /// </summary>
        internal const string UseAllThemes = "ALL";

        /// <summary>
        /// Use Custom Themes only - created from URL Parameter UseThemes
        /// </summary>
        internal const string UseOnlyCustomThemes = "CUSTOM";

        /// <summary>
        /// Enum to Specify Mode of theme usage
        /// </summary>
        internal enum UseThemes
        {
            /// <summary>
            /// UseThemes URL Parameter not specified
            /// </summary>
            NotSpecified,

            /// <summary>
            /// Use All Themes mode - created from URL Parameter Useall=X or useThemes= ALL
            /// </summary>
            All,

            /// <summary>
            /// Use Custom Themes only - created from URL Parameter UseThemes=CUSTOM
            /// </summary>
            Custom
        }

        /// <summary>
        /// The active theme. It is assigned only here in the constructor and in SwitchTheme. It
        /// starts as the Quartz light or Quartz dark theme, depending on CfgUtil.AppsInLightMode.
        /// LoadSkin, LoadStyles and the Runs* properties all read it.
        /// </summary>
        private Theme _currentTheme;

        /// <summary>
        /// The Dark theme.
        /// </summary>
        private NwbcBuiltInTheme _darkTheme;

        /// <summary>
        /// The Light theme.
        /// </summary>
        private NwbcBuiltInTheme _lightTheme;

        /// <summary>
        /// The Blue Crystal theme.
        /// </summary>
        private NwbcBuiltInTheme _blueCrystalTheme;

        /// <summary>
        /// The High Contrast Black theme.
        /// </summary>
        private NwbcBuiltInTheme _hcbTheme;

        /// <summary>
        /// Belize theme.
        /// </summary>
        private NwbcBuiltInTheme _belizeTheme;

        /// <summary>
        /// BelizeHcb Theme - created when Belize_HCB gets detected as a base theme for the custom theme.
        /// Since Belize_HCB isnt the part of the Standard Wd Theme list and is also not present in nwbc supported themes list 'themesId' it is created manually.
        /// </summary>
        private NwbcBuiltInTheme _sapHcbTheme;

        /// <summary>
        /// BelizeHcw Theme - created when Belize_HCW gets detected as a base theme for the custom theme.
        /// Since Belize_HCW isnt the part of the Standard Wd Theme list and is also not present in nwbc supported themes list 'themesId' it is created manually.
        /// </summary>
        private NwbcBuiltInTheme _sapHcwTheme;


        /// <summary>
        /// The two Quartz themes. The constructor maps them to the external names "sap_fiori_3" and
        /// "sap_fiori_3_dark", and one of them becomes both the starting theme and _defaultTheme.
        /// </summary>
        private NwbcBuiltInTheme _quartzLightTheme;//Sap_fiori_3
        private NwbcBuiltInTheme _quartzDarkTheme;//Sap_fiori_3_dark

        /// <summary>
        /// Default theme.
        /// </summary>
        private NwbcBuiltInTheme _defaultTheme;

        /// <summary>
        /// Kept so that LoadShapedTabIcons can remove the previously merged 16x16 icon dictionary
        /// before it merges a freshly loaded one. Without this, each theme switch would stack
        /// another copy into the application's merged dictionaries.
        /// </summary>
        private ResourceDictionary _iconsDictionary16x16;

        /// <summary>
        /// Same role as the 16x16 field, for the 48x48 icon dictionary that LoadShapedTabIcons
        /// reloads on each theme switch.
        /// </summary>
        private ResourceDictionary _iconsDictionary48x48;

        /// <summary>
        /// Backing field for BitmapSourceCreatorThread. It is created on first access of that
        /// property and then reused for the rest of the process.
        /// </summary>
        private static StaThread _bitmapSourceCreatorThread;

        /// <summary>
        /// Skin dictionary containing image definitions.
        /// </summary>
        static private ResourceDictionary _skinDictionary;

        /// <summary>
        /// URI for the Skin dictionary.
        /// </summary>
        static private Uri _skinUri;

        /// <summary>
        /// Styles dictionary containing style definitions.
        /// </summary>
        static private ResourceDictionary _stylesDictionary;

        /// <summary>
        /// URI for the Styles dictionary.
        /// </summary>
        static private Uri _stylesUri;

        /// <summary>
        /// Key constants.
        /// </summary>
        private const string RegistryFolder = "Software\\SAP\\General\\Appearance";

        /// <summary>
        /// Name of the 'AcceptFioriTheme' val.
        /// </summary>
        private const string SettingName = "AcceptFioriTheme";

        /// <summary>
        /// Canvas IDs for supported themes.
        /// </summary>
        private static string ThemeLight = NwbcThemeID.LIGHT.ToString();
        /// <summary>
        /// These strings are the member names of NwbcThemeID, such as "DARK" or "SAP_HCB". They are
        /// used as the ThemeId of the built-in themes, so RunsBelizeTheme, RunsQuartzTheme and
        /// LoadStyles match a theme by exact, case-sensitive string comparison against them.
        /// </summary>
        private static string ThemeDark = NwbcThemeID.DARK.ToString();
        private static string ThemeBlueCrystal = NwbcThemeID.BLUE_CRYSTAL.ToString();
        private static string ThemeHcb = NwbcThemeID.HCB.ToString();
        internal static String ThemeCustom = NwbcThemeID.CUSTOM.ToString();
        private static string ThemeBelize = NwbcThemeID.BELIZE.ToString();
        private static string ThemeSapHcb = NwbcThemeID.SAP_HCB.ToString();
        private static string ThemeSapHcw = NwbcThemeID.SAP_HCW.ToString();

        /// <summary>
        /// Fallback themes for Belize themes.
        /// </summary>
        private static string ThemeBelizeHcb = NwbcThemeID.BELIZE_HCB.ToString();
        /// <summary>
        /// Neither BELIZE_HCB nor BELIZE_HCW has a theme object of its own. The constructor adds
        /// their upper-cased ids to _themeToThemeId as aliases that point to _sapHcbTheme and
        /// _sapHcwTheme, and LoadStyles treats both ids as Belize.
        /// </summary>
        private static string ThemeBelizeHcw = NwbcThemeID.BELIZE_HCW.ToString();

        /// <summary>
        /// ThemeIds of the two Quartz themes. RunsQuartzTheme and LoadStyles compare the current
        /// theme, or a backend theme's base theme, against exactly these two strings.
        /// </summary>
        private static string ThemeQuartzLight = NwbcThemeID.QUARTZ_LIGHT.ToString();
        private static string ThemeQuartzDark = NwbcThemeID.QUARTZ_DARK.ToString();

        /// <summary>
        /// Ordered list behind Themes. The constructor appends the built-in themes, while
        /// AddCustomThemes and AddCustomTheme insert backend themes at index 0, so backend themes
        /// are listed ahead of the built-in ones.
        /// </summary>
        private List<Theme> _themes;
        /// <summary>
        /// Keys are upper-cased ids, which makes lookups case-insensitive. After construction it
        /// holds 11 keys for the 9 themes in _themes, because BELIZE_HCB and BELIZE_HCW are extra
        /// aliases. Dictionary.Add throws on a duplicate key, which is why every add path here
        /// checks ContainsKey first.
        /// </summary>
        private Dictionary<String, Theme> _themeToThemeId; //maintain mapping with upper case strings
        /// <summary>
        /// Lower-case external theme names mapped to internal ThemeIds. Several names may point to
        /// one theme, as "sap_belize_hcb" and "sap_fiori3_hcb" both do. GetThemeById and
        /// IsBuiltInTheme consult it only for ids that start with "sap_".
        /// </summary>
        private Dictionary<String, String> _externalToInternalId;
        /// <summary>
        /// Reverse of _externalToInternalId, keyed by exact ThemeId with no upper-casing. It holds
        /// only one external name per theme, so for the two high-contrast themes it returns the
        /// "sap_fiori3_" variant.
        /// </summary>
        private Dictionary<String, String> _internalToExternalId;

        /// <summary>
        /// Rendered tab icons as base64 PNG strings. The key is the icon resource key, or that key
        /// plus ",rtl" for the right-to-left variant. LoadShapedTabIcons fills it and
        /// GetBase64StringForIcon reads it.
        /// </summary>
        private Dictionary<String, String> _cachedBase64StringsForIcons;

        /// <summary>
        /// One TabIcon per distinct lower-cased icon name from both icon dictionaries. The 16x16
        /// and 48x48 entries are told apart only by the size text inside IconName.
        /// </summary>
        private readonly ObservableCollection<TabIcon> _tabIcons;

        /// <summary>
        /// Original Theme-parameter-sets - one for each theme with backend theme applied
        /// This set helps to restore the original state when backend theme is unloaded
        /// </summary>
        private Dictionary<NwbcBuiltInTheme, ThemeParameters> _originalThemeParameterSets;

        /// <summary>
        /// theme fall back for font icons
        /// </summary>
        private static FontFamily fontIconfontfamily = new FontFamily(new Uri("pack://application:,,,/"), @"./NwbcThemes;Component/Fonts/SAPGUI-Belize-Icons/#SAPGUI-Belize-Icons");

        /// <summary>
        /// The single instance.
        /// </summary>
        public static ThemeManager CurrentInstance
        {
            // Instance is a static readonly field initialized when the type is first used. That
            // means the constructor runs at that moment and needs Application.Current to exist,
            // because it loads and merges resource dictionaries.
            get { return Instance; }
        }

        /// <summary>
        /// Mode of theme usage.
        /// </summary>
        internal UseThemes UseThemesMode { get; set; }

        /// <summary>
        /// Private constructor.
        /// Singleton.
        /// </summary>
        private ThemeManager()
        {
            // All lookup tables must exist before the built-in themes are registered below.
            // LoadSkin and LoadShapedTabIcons, called at the end of the constructor, read several
            // of them.
            _themes = new List<Theme>();
            _themeToThemeId = new Dictionary<String, Theme>();
            _externalToInternalId = new Dictionary<String, String>();
            _internalToExternalId = new Dictionary<String, String>();

            _cachedBase64StringsForIcons = new Dictionary<string, string>();

            _tabIcons = new ObservableCollection<TabIcon>();
            _originalThemeParameterSets = new Dictionary<NwbcBuiltInTheme, ThemeParameters>();

            // Each built-in theme gets a text id for its display name, its ThemeId, a canvas id
            // and its ThemeId again. The dark and light themes share CanvasCorbu, and the two
            // high-contrast themes reuse CanvasBelizeHcb and CanvasBelizeHcw.
            _darkTheme = new NwbcBuiltInTheme(NwbcTextID.SH_STANDARD_THEME_NAME, ThemeDark, CanvasCorbu, ThemeDark);
            _lightTheme = new NwbcBuiltInTheme(NwbcTextID.SH_STANDARDLIGHT_THEME_NAME, ThemeLight, CanvasCorbu, ThemeLight);
            _blueCrystalTheme = new NwbcBuiltInTheme(NwbcTextID.SH_BLUE_CRYSTAL_THEME_NAME, ThemeBlueCrystal, CanvasBlueCrystal, ThemeBlueCrystal);
            _hcbTheme = new NwbcBuiltInTheme(NwbcTextID.SH_HIGHCONTRAST_THEME_NAME, ThemeHcb, CanvasHCB, ThemeHcb);
            _sapHcbTheme = new NwbcBuiltInTheme(NwbcTextID.SH_SAP_HCB_THEME_NAME, ThemeSapHcb, CanvasBelizeHcb, ThemeSapHcb);
            _sapHcwTheme = new NwbcBuiltInTheme(NwbcTextID.SH_SAP_HCW_THEME_NAME, ThemeSapHcw, CanvasBelizeHcw, ThemeSapHcw);
            _belizeTheme = new NwbcBuiltInTheme(NwbcTextID.SH_BELIZE_THEME_NAME, ThemeBelize, CanvasBelize, ThemeBelize);
            _quartzLightTheme = new NwbcBuiltInTheme(NwbcTextID.SH_QUARTZ_LIGHT_THEME_NAME, ThemeQuartzLight, CanvasQuartzLight, ThemeQuartzLight);
            _quartzDarkTheme = new NwbcBuiltInTheme(NwbcTextID.SH_QUARTZ_DARK_THEME_NAME, ThemeQuartzDark, CanvasQuartzDark, ThemeQuartzDark);

            // The current theme has to be set before LoadSkin, LoadStyles and LoadShapedTabIcons
            // run at the end of the constructor, because all three derive their resources from it.
            // _defaultTheme below uses the same test, so the two start out as the same object.
            _currentTheme = CfgUtil.AppsInLightMode() ? _quartzLightTheme : _quartzDarkTheme;
            int major = 0;
            int minor = 0;
            // Only major is used afterwards. It decides whether the two high-contrast themes get a
            // "quartz" or a "belize" SapGuiUrlParameterValue.
            RuntimeUtil.GetSapGuiVersion(ref major, ref minor);

            // The insertion order here is the order Themes reports for the built-in themes: six
            // regular themes first, then the three high-contrast ones. The BELIZE_HCB and
            // BELIZE_HCW aliases are not list entries.
            _themes.Add(_darkTheme);
            _themes.Add(_lightTheme);
            _themes.Add(_blueCrystalTheme);
            _themes.Add(_belizeTheme);
            _themes.Add(_quartzLightTheme);
            _themes.Add(_quartzDarkTheme);

            _themes.Add(_hcbTheme);
            _themes.Add(_sapHcbTheme);
            _themes.Add(_sapHcwTheme);

            // Keys are upper-cased so that GetThemeById and IsBuiltInTheme can match any casing.
            // For example, "quartz_light" finds _quartzLightTheme under "QUARTZ_LIGHT".
            _themeToThemeId.Add(_darkTheme.ThemeId.ToUpperInvariant(), _darkTheme);
            _themeToThemeId.Add(_lightTheme.ThemeId.ToUpperInvariant(), _lightTheme);
            _themeToThemeId.Add(_blueCrystalTheme.ThemeId.ToUpperInvariant(), _blueCrystalTheme);
            _themeToThemeId.Add(_hcbTheme.ThemeId.ToUpperInvariant(), _hcbTheme);
            _themeToThemeId.Add(_belizeTheme.ThemeId.ToUpperInvariant(), _belizeTheme);
            _themeToThemeId.Add(_quartzLightTheme.ThemeId.ToUpperInvariant(), _quartzLightTheme);
            _themeToThemeId.Add(_quartzDarkTheme.ThemeId.ToUpperInvariant(), _quartzDarkTheme);
            _themeToThemeId.Add(_sapHcbTheme.ThemeId.ToUpperInvariant(), _sapHcbTheme);
            _themeToThemeId.Add(_sapHcwTheme.ThemeId.ToUpperInvariant(), _sapHcwTheme);

            // Alias entries: looking up "belize_hcb" in any case returns _sapHcbTheme, and
            // IsBuiltInTheme reports true for it.
            _themeToThemeId.Add(ThemeBelizeHcb.ToUpperInvariant(), _sapHcbTheme);
            _themeToThemeId.Add(ThemeBelizeHcw.ToUpperInvariant(), _sapHcwTheme);

            // Only the dark theme is registered under "sap_corbu". The light theme below gets the
            // same three values but no map entries, so "sap_corbu" resolves to the dark theme and
            // GetExternalSapThemeId returns null for the light theme.
            _darkTheme.SapThemeUrlParameterValue = "sap_corbu";
            _darkTheme.WUIManglingParameterValue = "SAP_CORBU";
            _darkTheme.SapGuiUrlParameterValue = "corbu";
            _externalToInternalId.Add("sap_corbu", _darkTheme.ThemeId);
            _internalToExternalId.Add(_darkTheme.ThemeId, "sap_corbu");

            // The light theme's URL values are set on the theme object only, with no entry in
            // either id map, so external lookups never reach it.
            _lightTheme.SapThemeUrlParameterValue = "sap_corbu";
            _lightTheme.WUIManglingParameterValue = "SAP_CORBU";
            _lightTheme.SapGuiUrlParameterValue = "corbu";

            _blueCrystalTheme.SapThemeUrlParameterValue = "sap_bluecrystal";
            _blueCrystalTheme.WUIManglingParameterValue = "SAP_BLUECRYSTAL";
            _blueCrystalTheme.SapGuiUrlParameterValue = "BlueCrystal";
            _externalToInternalId.Add("sap_bluecrystal", _blueCrystalTheme.ThemeId);
            _internalToExternalId.Add(_blueCrystalTheme.ThemeId, "sap_bluecrystal");


            _belizeTheme.SapThemeUrlParameterValue = "sap_belize";
            _belizeTheme.WUIManglingParameterValue = "SAP_BELIZE";
            _belizeTheme.SapGuiUrlParameterValue = "Belize";
            _externalToInternalId.Add("sap_belize", _belizeTheme.ThemeId);
            _internalToExternalId.Add(_belizeTheme.ThemeId, "sap_belize");

            _hcbTheme.SapThemeUrlParameterValue = "sap_hcb";
            _hcbTheme.WUIManglingParameterValue = "SAP_HCB";
            _hcbTheme.SapGuiUrlParameterValue = "sap_hcb";
            _externalToInternalId.Add("sap_hcb", _hcbTheme.ThemeId);
            _internalToExternalId.Add(_hcbTheme.ThemeId, "sap_hcb");

            _sapHcbTheme.SapThemeUrlParameterValue = "sap_belize_hcb";
            _sapHcbTheme.WUIManglingParameterValue = "SAP_BELIZE_HCB";
            _sapHcbTheme.SapGuiUrlParameterValue = (major >= 7700) ? "sap_quartz_hcb" : "sap_belize_hcb";
            // Both external names resolve to the same internal id. The reverse map stores only
            // "sap_fiori3_hcb", so that name is what GetExternalSapThemeId returns for this theme.
            _externalToInternalId.Add("sap_fiori3_hcb", _sapHcbTheme.ThemeId);
            _externalToInternalId.Add("sap_belize_hcb", _sapHcbTheme.ThemeId);
            _internalToExternalId.Add(_sapHcbTheme.ThemeId, "sap_fiori3_hcb");

            _sapHcwTheme.SapThemeUrlParameterValue = "sap_belize_hcw";
            _sapHcwTheme.WUIManglingParameterValue = "SAP_BELIZE_HCW";
            _sapHcwTheme.SapGuiUrlParameterValue = (major >= 7700) ? "sap_quartz_hcw" : "sap_belize_hcw";
            _externalToInternalId.Add("sap_belize_hcw", _sapHcwTheme.ThemeId);
            _externalToInternalId.Add("sap_fiori3_hcw", _sapHcwTheme.ThemeId);
            _internalToExternalId.Add(_sapHcwTheme.ThemeId, "sap_fiori3_hcw");

            // Fallback theme for SwitchToStandardTheme when no built-in theme matches the
            // requested id. It uses the same light-mode test as the starting theme.
            _defaultTheme = CfgUtil.AppsInLightMode() ? _quartzLightTheme : _quartzDarkTheme;
            _quartzLightTheme.SapThemeUrlParameterValue = "sap_fiori_3";
            _quartzLightTheme.WUIManglingParameterValue = "SAP_FIORI_3";
            _quartzLightTheme.SapGuiUrlParameterValue = "quartz";
            _externalToInternalId.Add("sap_fiori_3", _quartzLightTheme.ThemeId);
            _internalToExternalId.Add(_quartzLightTheme.ThemeId, "sap_fiori_3");

            _quartzDarkTheme.SapThemeUrlParameterValue = "sap_fiori_3_dark";
            _quartzDarkTheme.WUIManglingParameterValue = "SAP_FIORI_3_DARK";
            _quartzDarkTheme.SapGuiUrlParameterValue = "quartz_dark";
            _externalToInternalId.Add("sap_fiori_3_dark", _quartzDarkTheme.ThemeId);
            _internalToExternalId.Add(_quartzDarkTheme.ThemeId, "sap_fiori_3_dark");

            // The constructor loads the skin before the styles, while SwitchTheme does the
            // reverse. At this point the current theme is a built-in one, so LoadSkin's cleanup
            // finds no previously applied backend parameters. LoadShapedTabIcons must run last
            // because it checks RunsBelizeTheme and RunsQuartzTheme to choose between font icons
            // and shaped icons.
            LoadSkin();
            LoadStyles();
            LoadShapedTabIcons();
            // Starting mode. SetDefaultThemeNameAndUseThemeMode later replaces it, and
            // RemoveBackendThemesOnLogOff sets it back to All.
            this.UseThemesMode = UseThemes.All;
        }

        /// <summary>
        /// Determines whether the theme id denotes a built-in theme.
        /// <param name="themeId"></param>
        /// </summary>
        internal bool IsBuiltInTheme(string themeId)
        {
            // An id registered in _themeToThemeId, aliases included, counts only if it maps to a
            // built-in theme object; a backend theme stored there falls through to the second
            // test. A null themeId throws NullReferenceException at the ToUpperInvariant call.
            if (_themeToThemeId.ContainsKey(themeId.ToUpperInvariant()) && _themeToThemeId[themeId.ToUpperInvariant()] is NwbcBuiltInTheme)
            {
                return true;
            }
            // The fallback accepts an external name. For example, "SAP_FIORI_3" is not a key of
            // _themeToThemeId, whose key is "QUARTZ_LIGHT", but lower-cased it is a key of
            // _externalToInternalId, so the result is true.
            return themeId.ToLowerInvariant().StartsWith("sap_") && _externalToInternalId.ContainsKey(themeId.ToLowerInvariant());
        }

        /// <summary>
        /// IsSapTheme - it determines whether the theme is a standard Wd theme or not
        /// <param name="themeId"></param>
        /// </summary>
        internal static bool IsSapTheme(string themeId)
        {
            // This is a pure, case-insensitive prefix test: "SAP_Anything" returns true even
            // though no such theme is registered. A null id throws NullReferenceException.
            if (themeId.ToLowerInvariant().StartsWith("sap_"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns a theme if existing with using the theme id
        /// <param name="themeId"></param>
        /// </summary>
        internal Theme GetThemeById(String themeId)
        {
            // Null and empty ids return null before any case conversion, so unlike IsBuiltInTheme
            // this method accepts null.
            if (string.IsNullOrEmpty(themeId))
            {
                return null;
            }
            if (_themeToThemeId.ContainsKey(themeId.ToUpperInvariant()))
            {
                return _themeToThemeId[themeId.ToUpperInvariant()];
            }
            // Second chance for external names. For example, "sap_belize_hcb" is not an
            // upper-cased key, but it maps to the internal id "SAP_HCB", which is then looked up
            // again in upper case to yield _sapHcbTheme.
            if (themeId.ToLowerInvariant().StartsWith("sap_") && _externalToInternalId.ContainsKey(themeId.ToLowerInvariant()))
            {
                var id = _externalToInternalId[themeId.ToLowerInvariant()];
                if (_themeToThemeId.ContainsKey(id.ToUpperInvariant()))
                {
                    return _themeToThemeId[id.ToUpperInvariant()];
                }
            }
            return null;
        }

        /// <summary>
        /// Return external SapTheme ID
        /// <param name="theme"></param>
        /// </summary>
        internal String GetExternalSapThemeId(NwbcBuiltInTheme theme)
        {
            // The lookup uses the exact ThemeId with no case conversion, matching how the
            // constructor filled _internalToExternalId. It returns null for themes without an
            // entry, such as the light theme or any backend theme. A null theme throws.
            var id = theme.ThemeId;
            if (_internalToExternalId.ContainsKey(id))
            {
                return _internalToExternalId[id];
            }
            return null;
        }

        /// <summary>
        /// This method parses "useThemes" related URL parameters and sets the theme mode accordingly
        /// </summary>
        /// <param name="useThemeString">if useThemes=custom then it is set to "CUSTOM" and in case useall=X it is set to "X"</param>
        /// <param name="defaultThemeNameString">"DEFAULTTHEME" theme set as URL parameter </param>
        internal void SetDefaultThemeNameAndUseThemeMode(string useThemeString, string defaultThemeNameString)
        {
            // The default theme id is stored, upper-cased, before the mode is decided, so it is
            // kept even when the mode ends up NotSpecified. A null argument leaves the property
            // null.
            DefaultThemeIdFromSystemInfo = defaultThemeNameString?.ToUpperInvariant();

            // Null is checked first so that the IsSet extension is never called on a null string.
            if (useThemeString == null || !useThemeString.IsSet())
            {
                UseThemesMode = UseThemes.NotSpecified;
                return;
            }

            // string.Equals here is ordinal and case-sensitive, so "custom" does not match
            // "CUSTOM" and ends up in All mode. A useall value of "X" matches neither constant and
            // also falls through to All.
            if (useThemeString.Equals(UseOnlyCustomThemes))
            {
                //parameter 'UseThemes' was set on URL with value CUSTOM
                UseThemesMode = UseThemes.Custom;
                return;
            }

            if (useThemeString.Equals(UseAllThemes))
            {
                //parameter 'useall' was set on URL with value X                
                UseThemesMode = UseThemes.All;
                return;
            }

            // Some other value given with parameter "usethemes" e.g. useThemes=MyCustomTheme
            UseThemesMode = UseThemes.All;
        }

        /// <summary>
        /// Loads all the tab icon definitions.
        /// </summary>
        private void LoadShapedTabIcons()
        {
            // The icon list is cleared before both dictionaries are read again. Otherwise each
            // theme switch would append another full set of TabIcon entries.
            _tabIcons.Clear();
            var iconResourceDictionary16x16 = new Uri("/NwbcThemes;component/TabIcons/Shaped/TabIcons16x16.xaml", UriKind.Relative);
            var iconResourceDictionary48x48 = new Uri("/NwbcThemes;component/TabIcons/Shaped/TabIcons48x48.xaml", UriKind.Relative);
            // The merged 16x16 dictionary from the previous load is removed first, so exactly one
            // copy of it stays merged into the application resources.
            if (_iconsDictionary16x16 != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(_iconsDictionary16x16);
            }
            _iconsDictionary16x16 = (ResourceDictionary)Application.LoadComponent(iconResourceDictionary16x16);
            Application.Current.Resources.MergedDictionaries.Add(_iconsDictionary16x16);
            LoadTabIcons(_iconsDictionary16x16);

            if (_iconsDictionary48x48 != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(_iconsDictionary48x48);
            }
            _iconsDictionary48x48 = (ResourceDictionary)Application.LoadComponent(iconResourceDictionary48x48);
            Application.Current.Resources.MergedDictionaries.Add(_iconsDictionary48x48);
            LoadTabIcons(_iconsDictionary48x48);

            //flush cached icons when shaped icons are reloaded
            _cachedBase64StringsForIcons.Clear();
            
            // The base64 cache was emptied just before this, because the conversion methods use
            // Dictionary.Add, which would throw on keys left from the previous theme. Belize and
            // Quartz-based themes render glyphs from the icon font, and the 48x48 set is drawn as
            // 30x30 bitmaps. All other themes render the shaped brushes at their nominal 16x16 and
            // 48x48 sizes.
            if (RunsBelizeTheme || RunsQuartzTheme)
            {
                ConvertFontIconsToBase64(_iconsDictionary16x16, 16, 16);
                ConvertFontIconsToBase64(_iconsDictionary48x48, 30, 30);
            }
            else
            {
                ConvertShapedTabIconsToBase64(_iconsDictionary16x16, 16, 16);
                ConvertShapedTabIconsToBase64(_iconsDictionary48x48, 48, 48);
            }
        }

        /// <summary>
        /// Each key is resolved as a brush through Application.Current.Resources, which works
        /// because the dictionary was merged there just before. A key that does not resolve to a
        /// Brush yields a null source, and no cache entry is made for it.
        /// </summary>
        private void ConvertShapedTabIconsToBase64(ResourceDictionary dictionary, double iconWidth, double iconHeight)
        {
            foreach (var key in dictionary.Keys)
            {
                var keyname = key as string;

                //shaped icons
                var brush = GetIconBrush(keyname);

                var source = GetBitmapSourceForIcon(brush, iconWidth, iconHeight, false);
                if (source != null)
                {
                    _cachedBase64StringsForIcons.Add(keyname, UiUtil.GetBase64FromBitmap(source, "PNG", "32"));
                }

                // The second render forces right-to-left whatever the main window's flow direction
                // is. The first render passed rtl=false, so it is always left-to-right.
                source = GetBitmapSourceForIcon(brush, iconWidth, iconHeight, true, true);
                if (source != null)
                {
                    _cachedBase64StringsForIcons.Add(keyname + ",rtl", UiUtil.GetBase64FromBitmap(source, "PNG", "32"));
                }
            }
        }

        /// <summary>
        /// Both directions are rendered first and stored only as a pair. A key without a font
        /// mapping returns null for both and is skipped.
        /// </summary>
        private void ConvertFontIconsToBase64(ResourceDictionary dictionary, double iconWidth, double iconHeight)
        {
            foreach (var key in dictionary.Keys)
            {
                var keyname = key as string;
                //font icons            
                var source = GetBitmapSourceForFontSymbolCanvas(keyname, iconWidth, iconHeight, false);
                // The mirroring in GetBitmapSourceForFontSymbol only applies when the height is at
                // least 30. In the 16x16 pass, the ",rtl" entry therefore holds the same image as
                // the normal one, while in the 30x30 pass it is flipped horizontally.
                var sourceRTL = GetBitmapSourceForFontSymbolCanvas(keyname, iconWidth, iconHeight, true);
                if (source != null && sourceRTL != null)
                {
                    var base64 = UiUtil.GetBase64FromBitmap(source, "PNG", "32");

                    _cachedBase64StringsForIcons.Add(keyname, base64);

                    var base64RTL = UiUtil.GetBase64FromBitmap(sourceRTL, "PNG", "32");
                    _cachedBase64StringsForIcons.Add(keyname + ",rtl", base64RTL);
                }
            }
        }



        /// <summary>
        /// Static shortcut that asks the singleton whether the current theme is Belize-based.
        /// </summary>
        public static bool IsBelizeTheCurrentTheme()
        {
            return CurrentInstance.RunsBelizeTheme;
        }

        public static bool IsQuartzTheCurrentTheme()
        {
            return CurrentInstance.RunsQuartzTheme;
        }

        /// <summary>
        /// Only the dark theme itself, or a backend theme whose base theme is the dark theme,
        /// counts as dark. The light theme is not included, even though it shares the Corbu canvas.
        /// </summary>
        public bool RunsCorbuDark
        {
            get
            {
                return CurrentTheme.ThemeId.Equals(ThemeDark) || (CurrentTheme.IsBackendTheme() && (CurrentTheme as BackendTheme).BaseTheme != null && (CurrentTheme as BackendTheme).BaseTheme.ThemeId.Equals(ThemeDark));
            }
        }

        /// <summary>
        /// True for either Quartz theme, or for a backend theme whose non-null base theme is one of
        /// them. A backend theme with no base theme yields false.
        /// </summary>
        public bool RunsQuartzTheme
        {
            get
            {
                return CurrentTheme.ThemeId.Equals(ThemeQuartzLight) || CurrentTheme.ThemeId.Equals(ThemeQuartzDark) ||
                    (CurrentTheme.IsBackendTheme() && ((CurrentTheme as BackendTheme).BaseTheme != null && (CurrentTheme as BackendTheme).BaseTheme.ThemeId.Equals(ThemeQuartzLight) ||
                    (CurrentTheme as BackendTheme).BaseTheme != null && (CurrentTheme as BackendTheme).BaseTheme.ThemeId.Equals(ThemeQuartzDark)));
            }
        }

        /// <summary>
        /// The high-contrast themes SAP_HCB and SAP_HCW count as Belize. A backend theme whose CSS
        /// declares "Quartz_HCB" gets _sapHcbTheme as its base in getCustomThemeParameters, so it
        /// also reports Belize here.
        /// </summary>
        public bool RunsBelizeTheme
        {
            get
            {
                if (CurrentTheme.ThemeId.Equals(ThemeBelize) || CurrentTheme.ThemeId.Equals(ThemeSapHcb) || CurrentTheme.ThemeId.Equals(ThemeSapHcw))
                {
                    return true;
                }
                if (CurrentTheme.IsBackendTheme() && ((CurrentTheme as BackendTheme).BaseTheme != null && (CurrentTheme as BackendTheme).BaseTheme.ThemeId.Equals(ThemeBelize) ||
                    (CurrentTheme as BackendTheme).BaseTheme != null && (CurrentTheme as BackendTheme).BaseTheme.ThemeId.Equals(ThemeSapHcw) ||
                    (CurrentTheme as BackendTheme).BaseTheme != null && (CurrentTheme as BackendTheme).BaseTheme.ThemeId.Equals(ThemeSapHcb)))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// AsReadOnly wraps the live list rather than copying it, so callers see later additions
        /// and removals. Enumerating it while AddCustomThemes or a Remove* method changes the list
        /// throws InvalidOperationException.
        /// </summary>
        public IEnumerable<Theme> Themes
        {
            get
            {
                return _themes.AsReadOnly();
            }
        }

        /// <summary>
        /// Both filters are deferred LINQ queries that are evaluated on each enumeration, so they
        /// always reflect the list's current contents.
        /// </summary>
        public IEnumerable<Theme> BackendThemes
        {
            get
            {
                return _themes.Where<Theme>(t => t is BackendTheme);
            }
        }
        public IEnumerable<Theme> StandardThemes
        {
            get
            {
                return _themes.Where<Theme>(t => t is NwbcBuiltInTheme);
            }
        }
        /// <summary>
        /// Each call builds a new collection filtered by the text "16x16" in the name. Changes to
        /// the returned collection do not affect _tabIcons.
        /// </summary>
        public ObservableCollection<TabIcon> TabIcons16X16
        {
            get
            {
                return new ObservableCollection<TabIcon>(this._tabIcons.Where(x => x.IconName.Contains("16x16")));
            }
        }

        public ObservableCollection<TabIcon> TabIcons48X48
        {
            get
            {
                var tabIcon48X48 = new ObservableCollection<TabIcon>(this._tabIcons.Where(x => x.IconName.Contains("48x48")));
                return tabIcon48X48;
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive. Stored names are lower case, so "Index16x16"
        /// returns false here, whereas GetIconResourceKey lower-cases its input first.
        /// </summary>
        public bool ContainsIcon(string iconName)
        {
            return this._tabIcons.Any(tabIcon => tabIcon.IconName.Equals(iconName));
        }

        /// <summary>
        /// Paints the brush onto an off-screen Grid of the requested size and renders it at 96 DPI.
        /// A null brush returns null, which the callers treat as "no icon".
        /// </summary>
        public static BitmapSource GetBitmapSourceForIcon(Brush brush, double width, double height, bool rtl, bool forceRtl = false)
        {
            if (brush != null)
            {
                var grid = new Grid { Width = width, Height = height, Background = brush };

                if (rtl)
                {
                    // The || short-circuits, so Application.Current.MainWindow is read only when
                    // forceRtl is false. With rtl false the flow direction is never changed.
                    if (forceRtl || Application.Current.MainWindow.FlowDirection == FlowDirection.RightToLeft)
                        grid.FlowDirection = FlowDirection.RightToLeft;
                }

                // A Grid that was never added to a window is not laid out by WPF, so Measure,
                // Arrange and UpdateLayout are called by hand to give it a real size before it is
                // rendered into a bitmap.
                var size = new Size(width, height);
                grid.Measure(size);
                grid.Arrange(new Rect(grid.DesiredSize));
                grid.ApplyTemplate();
                grid.UpdateLayout();

                var bitmap = UiUtil.GetBitmapForVisual(grid, 96, 96);

                return bitmap;
            }

            return null;
        }

        /// <summary>
        /// Icon-canvas variant: 27-point glyph at normal weight. The brush comes from the
        /// application resource "FontIconBitmapsBrush", so the colour follows whichever theme
        /// dictionaries are merged at the time.
        /// </summary>
        public static BitmapSource GetBitmapSourceForFontSymbolCanvas(string resourceKey, double width, double height, bool rtl)
        {
            return GetBitmapSourceForFontSymbol(resourceKey, width, height, 27, FontWeights.Normal, (SolidColorBrush)Application.Current.Resources["FontIconBitmapsBrush"], rtl);
        }

        /// <summary>
        /// Taskbar variant: 16x16 bitmap, 14-point bold glyph, brush from
        /// "TaskbarFontIconBitmapsBrush", and never mirrored.
        /// </summary>
        public static BitmapSource GetBitmapSourceForFontSymbolTaskbar(string resourceKey)
        {
            return GetBitmapSourceForFontSymbol(resourceKey, 16, 16, 14, FontWeights.Bold, (SolidColorBrush)Application.Current.Resources["TaskbarFontIconBitmapsBrush"]);
        }

        /// <summary>
        /// Turns an icon resource key into one glyph of the icon font drawn into a bitmap. Returns
        /// null when FontIconMapping has no entry for the key with its size tag removed.
        /// </summary>
        public static BitmapSource GetBitmapSourceForFontSymbol(string resourceKey, double width, double height, int fontsize, FontWeight fontweight, SolidColorBrush brush, bool rtl = false)
        {
            var key = resourceKey;            

            //strip 48x48 or 16x16 from resource key
            if (resourceKey.Contains("48x48") || resourceKey.Contains("16x16"))
            {
                // The last five characters are cut off, for example "index48x48" becomes "index",
                // so the size variants of an icon share one FontIconMapping entry.
                key = resourceKey.Substring(0,resourceKey.Length - 5);
            }
            
            int fontInt;

            if (FontIconMapping.Mapping.ContainsKey(key))
            {
                FontIcon fonticon = FontIconMapping.Mapping[key];
                fontInt = (int)fonticon;
            }
            else
                return null;


            // The enum value of the mapped FontIcon is a code point, and ConvertFromUtf32 turns it
            // into the one-glyph string. The culture and flow direction are fixed, so the glyph
            // does not depend on the UI language.
            var formattedText = new FormattedText(
                    Char.ConvertFromUtf32(fontInt),
                    new CultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface(fontIconfontfamily, FontStyles.Normal, fontweight, FontStretches.Normal),
                    fontsize,
                    brush

                    );
            var drawingVisual = new DrawingVisual();
            var drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawText(formattedText, new Point(0, 0));
            drawingContext.Close();

            var bmp = new RenderTargetBitmap(
              (int)width, (int)height, 96, 96, PixelFormats.Pbgra32);

            //rotate drawingvisual for flatform isues with ISmall
            if(height >= 30 & rtl)
                drawingVisual.Transform = new ScaleTransform(-1, 1, width / 2, height / 2);

            // For rtl at a height of 30 or more, the visual was given a horizontal flip around the
            // bitmap's centre before this render. For example, a 30x30 icon is mirrored around
            // (15,15). The drawn text starts at (0,0), and anything outside width by height is cut
            // off.
            bmp.Render(drawingVisual);

            return bmp;
        }

        /// <summary>
        /// Checking Contains first avoids a lookup for missing keys. A key that holds a non-Brush
        /// value also yields null through the as cast.
        /// </summary>
        public static Brush GetIconBrush(string resourceKey)
        {
            if (Application.Current.Resources.Contains(resourceKey))
            {
                var brush = Application.Current.Resources[resourceKey] as Brush;
                return brush;
            }
            return null;
        }

        /// <summary>
        /// Created on the first read of this property and kept in the static field afterwards.
        /// </summary>
        private static StaThread BitmapSourceCreatorThread
        {
            get
            {
                if (_bitmapSourceCreatorThread == null)
                {
                    _bitmapSourceCreatorThread = new StaThread("Bitmap Source Creator");
                }
                return _bitmapSourceCreatorThread;
            }
        }

        /// <summary>
        /// Reads only the cache that LoadShapedTabIcons filled for the current theme. For example,
        /// ("index16x16", rtl: true) looks up "index16x16,rtl". It returns null if that key was
        /// never rendered.
        /// </summary>
        public static string GetBase64StringForIcon(string resourceKey, double width, double height, bool rtl)
        {
            var key = resourceKey + (rtl ? ",rtl" : "");

            if (ThemeManager.CurrentInstance._cachedBase64StringsForIcons.ContainsKey(key))
            {
                return ThemeManager.CurrentInstance._cachedBase64StringsForIcons[key];
            }
            return null;
        }

        public Theme CurrentTheme
        {
            get { return _currentTheme; }
        }

        /// <summary>
        /// Returns the composed lower-case name rather than the stored one. For example, ("Index",
        /// "16x16") gives "index16x16" when such an icon exists. dimensions is appended without
        /// lower-casing, so it must already be in lower case to match. An empty icon list returns
        /// null at once.
        /// </summary>
        public string GetIconResourceKey(string iconName, String dimensions)
        {
            if (_tabIcons.Count == 0)
            {
                return null;
            }
            // The input is lower-cased and joined with the size before the linear search, and each
            // stored name is lower-cased again for the comparison.
            iconName = iconName.ToLowerInvariant() + dimensions;
            foreach (var tabIcon in _tabIcons)
            {
                if (tabIcon.IconName.ToLowerInvariant().Equals(iconName))
                {
                    return iconName;
                }
            }
            return null;
        }

        /// <summary>
        /// Static initializers run in textual order, and this field is declared after the static
        /// theme-id strings, the font family and the other static fields. That guarantees those
        /// values are set before the constructor reads them.
        /// </summary>
        private static readonly ThemeManager Instance = new ThemeManager();

        /// <summary>
        /// Key names are lower-cased and "shape" is removed anywhere in them, then duplicates
        /// within this dictionary are dropped. Every key is cast to string, so a non-string key
        /// would throw InvalidCastException.
        /// </summary>
        private void LoadTabIcons(ResourceDictionary iconDictionary)
        {
            // Create a new TabIcon instance for every tab icon definition found in the definition file.
            var nameList = new List<String>();
            foreach (string name in iconDictionary.Keys)
            {
                // For example, "Shape48x48" becomes "48x48", and two keys that differ only in case
                // produce a single TabIcon.
                var nameAdj = name.ToLowerInvariant().Replace("shape", "");// converts shape16x16 to 16x16, converts Shape48x48 to 48x48                
                if (!nameList.Contains(nameAdj))
                {
                    nameList.Add(nameAdj);
                }
            }

            foreach (var name in nameList)
            {
                _tabIcons.Add(new TabIcon(name));
            }
        }

        /// <summary>
        /// Values a backend theme wrote directly into Application.Current.Resources hide the merged
        /// dictionaries. Removing them when a built-in theme is current lets the skin and style
        /// dictionaries' values show again.
        /// </summary>
        private void LoadSkin()
        {
            // Resources modified by a back-end theme must be removed again in built-in themes
            if (_currentTheme is NwbcBuiltInTheme)
            {
                RemoveModifiedResources();
            }

            // ThemeImage was switched to the new theme, or to a backend theme's base, before
            // SwitchTheme calls this method, so the resolved URI follows that theme.
            var uri = ThemeImage.GetThemeRootUriSourceFromRelativePath("RootDictionary.xaml");
            // The new skin is merged before the old one is removed, so keys defined by both stay
            // resolvable throughout the swap. The skin is only replaced when the URI changed and
            // the old dictionary is still merged.
            if ((_skinDictionary != null) && !(_skinUri.Equals(uri)))
            {
                if (Application.Current.Resources.MergedDictionaries.Contains(_skinDictionary))
                {
                    var newSkin = (ResourceDictionary)Application.LoadComponent(uri);
                    Application.Current.Resources.MergedDictionaries.Add(newSkin);
                    Application.Current.Resources.MergedDictionaries.Remove(_skinDictionary);
                    _skinDictionary = newSkin;
                }
            }
            else if (_skinDictionary == null)
            {
                _skinDictionary = (ResourceDictionary)Application.LoadComponent(uri);
                Application.Current.Resources.MergedDictionaries.Add(_skinDictionary);
            }

            // Apply resources of back-end theme if one is applied
            if (_currentTheme is BackendTheme)
            {
                // Backend parameters are applied after the skin dictionary is in place. Values
                // written directly into the application resources then take precedence over the
                // skin's merged values.
                ApplyBackendTheme();
            }

            // Remembered so that the next call can tell whether the skin URI actually changed.
            _skinUri = uri;
        }

        /// <summary>
        /// Cleans up old, no longer used resources.
        /// </summary>
        private void RemoveModifiedResources()
        {
            // The keys last written by ApplyBackendTheme are removed from the top-level
            // application resources. The set itself is kept, and ApplyBackendTheme later uses it
            // to decide what is left over.
            if (_lastAppliedCustomThemeParameterSet != null && _lastAppliedCustomThemeParameterSet.Count > 0)
            {
                foreach (string key in _lastAppliedCustomThemeParameterSet.Keys)
                {
                    Application.Current.Resources.Remove(key);
                }
            }
        }

        /// <summary>
        /// Picks one of three style folders from the current theme, or from a backend theme's base
        /// theme. For example, a backend theme based on _sapHcbTheme gets "Belize", either Quartz
        /// theme gets "Quartz", and the dark, light, Blue Crystal and HCB themes all fall through
        /// to "Corbu".
        /// </summary>
        private void LoadStyles()
        {
            string folder = "";
            
            // The BELIZE_HCB and BELIZE_HCW ids are tested as well as SAP_HCB and SAP_HCW, because
            // a theme or base theme may carry either form.
            if (CurrentTheme.ThemeId == ThemeBelize
                || CurrentTheme.ThemeId == ThemeSapHcb
                || CurrentTheme.ThemeId == ThemeSapHcw
                || CurrentTheme.ThemeId == ThemeBelizeHcw
                || CurrentTheme.ThemeId == ThemeBelizeHcb
                || (CurrentTheme.IsBackendTheme() && (CurrentTheme as BackendTheme).BaseTheme != null 
                    && ((CurrentTheme as BackendTheme).BaseTheme.ThemeId == ThemeBelize
                    || (CurrentTheme as BackendTheme).BaseTheme.ThemeId == ThemeSapHcb
                    || (CurrentTheme as BackendTheme).BaseTheme.ThemeId == ThemeSapHcw
                    || (CurrentTheme as BackendTheme).BaseTheme.ThemeId == ThemeBelizeHcb
                    || (CurrentTheme as BackendTheme).BaseTheme.ThemeId == ThemeBelizeHcw)))
            {
                folder = "Belize";
            }
            else if (CurrentTheme.ThemeId == ThemeQuartzLight
                || CurrentTheme.ThemeId == ThemeQuartzDark
                || (CurrentTheme.IsBackendTheme() && (CurrentTheme as BackendTheme).BaseTheme != null
                    && ((CurrentTheme as BackendTheme).BaseTheme.ThemeId == ThemeQuartzLight
                    || (CurrentTheme as BackendTheme).BaseTheme.ThemeId == ThemeQuartzDark)))
            {
                folder = "Quartz";
            }
            else
            {
                folder = "Corbu";
            }
            // The folder name is the only variable part of the styles URI, so switching between
            // two themes in the same family leaves the styles untouched.
            Uri uri = new Uri("/NwbcCore;component/ui/styles/" + folder + "/RootDictionary.xaml", UriKind.Relative);

            // Unlike LoadSkin, the old styles are removed before the new ones are added. The
            // dictionary is swapped only when the URI changed and the old one is still merged.
            if ((_stylesDictionary != null) && !(uri.Equals(_stylesUri)))
            {
                if (Application.Current.Resources.MergedDictionaries.Contains(_stylesDictionary))
                {
                    Application.Current.Resources.MergedDictionaries.Remove(_stylesDictionary);
                    _stylesDictionary = (ResourceDictionary)Application.LoadComponent(uri);
                    Application.Current.Resources.MergedDictionaries.Add(_stylesDictionary);
                }
            }
            else if (_stylesDictionary == null)
            {
                _stylesDictionary = (ResourceDictionary)Application.LoadComponent(uri);
                Application.Current.Resources.MergedDictionaries.Add(_stylesDictionary);
            }

            // Stored for the URI comparison on the next switch.
            _stylesUri = uri;
        }

        internal static event EventHandler ThemeChanged;

        /// <summary>
        /// Switching to the theme that is already current returns early, so none of the
        /// dictionaries or icons are reloaded.
        /// </summary>
        public void SwitchTheme(Theme newTheme)
        {
            using (new Footprint(null, "newTheme=", newTheme))
            {
                if (_currentTheme == newTheme)
                {
                    return;
                }
            }

            // A backend theme loads the images of its base theme. BaseTheme must be set, normally
            // by ParseCustomTheme, or the following line throws NullReferenceException.
            _currentTheme = newTheme;
            if (newTheme is BackendTheme)
            {
                ThemeImage.SwitchTheme((newTheme as BackendTheme).BaseTheme.ThemeId);
            }
            else
            {
                ThemeImage.SwitchTheme(newTheme.ThemeId);
            }
            // Styles are loaded before the skin. LoadSkin applies a backend theme's parameters
            // last, so those values win over both dictionaries.
            LoadStyles();
            LoadSkin();

            // The event is raised with the singleton as sender. Handlers run before the tab icons
            // are re-rendered, so the base64 cache they can read still holds the previous theme's
            // icons.
            if (ThemeChanged != null)
            {
                ThemeChanged(Instance, new EventArgs());
            }

            // Icons are rebuilt for the new theme, which resets both the TabIcon list and the
            // base64 cache.
            LoadShapedTabIcons();

            UiUtil.FireIsRunningInRemoteAppModeChanged();
        }

        internal bool ResourcesCustomized { get; private set; }

        internal bool StandardThemeParameterChanged { get; set; }

        internal bool IsCustomThemeAvailable { get; set; }

        internal bool IsCustomThemeAvailableAtBackend { get; set; }

        /// <summary>
        /// A Backend theme which had been loaded in a previous client session and is still cached.
        /// May be shown to the user at theme selection dialog.
        /// </summary>
        internal BackendTheme RestoredCachedTheme { get; set; }

        /// <summary>
        /// Custom Theme Parameter Set - Contains all parameters of custom theme
        /// </summary>
        private ThemeParameters _customThemeParameterSet;

        /// <summary>
        /// Last Applied Custom Theme Parameter Set - Contains all parameters of custom theme last applied
        /// </summary>
        private ThemeParameters _lastAppliedCustomThemeParameterSet;

        /// <summary>
        /// Name of most recently parsed, currently still cached CSS file
        /// </summary>
        private string _lastParsedCssFileName;

        /// <summary>
        /// Most recently parsed, currently still cached CSS file content
        /// </summary>
        private CssDocument _css;

        /// <summary>
        /// Parses for ThemeParameters - theme data gets cached here for later use
        /// </summary>
        /// <param name="theme">theme object to be populated with the parsed CSS values</param>
        /// <param name="cssFileName">CSS file providded by backend theme</param>
        /// <param name="themeRoot">theme files root path on backend, e.g.: https://&lt;host&gt;:&lt;port&gt;/sap/public/bc/themes/&lt;user&gt;/BackendName_blue_RGB</param>
        public bool ParseCustomTheme(BackendTheme theme, string cssFileName, string themeRoot)
        {
            // Parses a backend theme's CSS into resource overrides and a base theme. It stores the
            // overrides in the shared _customThemeParameterSet, which later replaces the previous
            // set even if the new one is empty, and sets theme.BaseTheme. It returns true only
            // when at least one parameter and a base theme were found. Any exception is logged and
            // returns false.
            try
            {
                // The parsed document is cached per file name, so calling again with the same file
                // skips re-parsing. If Parse throws, the previous document and file name stay
                // cached.
                if (_css == null || _lastParsedCssFileName == null || !_lastParsedCssFileName.Equals(cssFileName))
                {
                    // Load CSS file
                    var parser = new CssParser(cssFileName); // parser for css file
                    parser.Parse();
                    _css = parser.Document;
                    _lastParsedCssFileName = cssFileName; // mark this CSS file as most recently parsed and cached
                }

                //Choose currently valid base theme here and pass it on
                NwbcBuiltInTheme baseTheme;

                // baseTheme comes back as an out value, because the base is only known once the
                // "sapBaseThemeType" rule has been read.
                var customThemeParameterSet = getCustomThemeParameters(_css, themeRoot, theme, out baseTheme);
                _customThemeParameterSet = customThemeParameterSet;
                theme.BaseTheme = baseTheme;

                // Failing the check does not undo the assignments above: the shared parameter set
                // and theme.BaseTheme keep whatever was found.
                if (customThemeParameterSet != null && customThemeParameterSet.Count > 0 && baseTheme != null)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Log.LogException(e, "Failed to parse Customer CSS Theme File - custom theme may not be applied completely");
                return false;
            }
        }

        /// <summary>
        /// Applies custom back-end theme on top of standard theme
        /// </summary>
        private void ApplyBackendTheme()
        {
            // Nothing is applied unless the current theme is a backend theme with a base theme and
            // ParseCustomTheme has left a non-empty parameter set.
            if (!(_currentTheme is BackendTheme) || (_currentTheme as BackendTheme).BaseTheme == null)
            {
                return;
            }

            // ---------------------------------------------
            //         Apply custom resources
            // ---------------------------------------------
            if (_customThemeParameterSet == null || _customThemeParameterSet.Count == 0)
                return;

            // For example, if the previous backend theme wrote keys {A,B} and the new set is
            // {B,C}, then B and C are overwritten and B is removed from the last-applied set. The
            // cleanup below then removes A from the application resources, and the last-applied
            // set becomes a copy of {B,C}.
            foreach (string key in _customThemeParameterSet.Keys)
            {
                // Only keys that already exist somewhere in the application resources, merged
                // dictionaries included, are overwritten. Assigning through the indexer stores the
                // value at the top level, where it hides the merged value.
                var res = Application.Current.Resources.Contains(key) ? Application.Current.Resources[key] : null;

                if (res != null)
                {
                    Application.Current.Resources[key] = _customThemeParameterSet[key];

                    // Removing the key marks it as still in use, so the cleanup below keeps the
                    // value just written.
                    if (_lastAppliedCustomThemeParameterSet != null && _lastAppliedCustomThemeParameterSet.ContainsKey(key))
                    {
                        _lastAppliedCustomThemeParameterSet.Remove(key); //it was processed
                    }

                }
            }
            // cleanup:
            // This clean up removes only the elements in last applied set which were not used for current theme
            if (_lastAppliedCustomThemeParameterSet != null && _lastAppliedCustomThemeParameterSet.Count > 0)
            {
                // The keys left over belong only to the previously applied backend theme. Removing
                // them lets the merged dictionaries' values show again.
                foreach (string key in _lastAppliedCustomThemeParameterSet.Keys)
                {
                    Application.Current.Resources.Remove(key);
                }
            }

            // Save a copy of the last applied theme parameters in the memory, since the loop
            // above removes processed keys from it.
            _lastAppliedCustomThemeParameterSet = new ThemeParameters(_customThemeParameterSet);
        }

        /// <summary>
        /// Returns the branding image of the current backend theme, or default(BrandingImageData)
        /// for a built-in theme. getCustomThemeParameters may set BrandingImage in a download
        /// callback, so an early call can see the value from before the download finished.
        /// </summary>
        public BrandingImageData GetCurrentBrandingImageData()
        {
            if (ThemeManager.CurrentInstance.CurrentTheme is BackendTheme)
            {
                return (ThemeManager.CurrentInstance.CurrentTheme as BackendTheme).BrandingImage;
            }
            return default(BrandingImageData);
        }

        private void getDifferences(CssDocument css)
        {
            Dictionary<string, string> differences = new Dictionary<string, string>();
            try
            {
                foreach (var rule in css.Rules)
                {
                    var resKey = rule.Class;

                    if (resKey.StartsWith("sapThemeMetaData"))
                    {
                        continue;
                    }

                    double opacity = double.NaN; //Opacity 
                    object createdResource = null;

                    foreach (var element in rule.Attributes)
                    {
                        resKey = rule.Class;
                        try
                        {
                            if (element.Type == Attribute.ValueType.Color)
                            {
                                bool containsKey = Application.Current.Resources.Contains(resKey);
                                if (!containsKey)
                                {
                                    if ((containsKey = Application.Current.Resources.Contains(resKey + "TextColor")))
                                    {
                                        resKey += "TextColor";
                                    }
                                }
                                if (containsKey)
                                {
                                    var res = Application.Current.Resources[resKey];

                                    if (differences.ContainsKey(resKey))
                                    {
                                        differences.Remove(resKey);
                                    }
                                    if (Application.Current.Resources[resKey].ToString() != element.Value.ToString())
                                    {
                                        differences.Add(resKey, element.Value.ToString() + "-" + res.ToString());
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            var str = "";
            foreach (var difference in differences)
            {
                str += difference + "\n";
            }
        }

        /// <summary>
        /// Each CSS rule's class name is treated as an application resource key.
        /// "nwbc-branding-image" rules produce the theme's branding image, and the
        /// "sapBaseThemeType" rule selects the base theme. Every other rule is converted into a
        /// value whose type matches the existing resource with that key. An exception inside a
        /// single attribute skips only that attribute; any other exception stops the loop, and the
        /// parameters collected so far are still returned.
        /// </summary>
        private ThemeParameters getCustomThemeParameters(CssDocument css, string themeRoot, BackendTheme theme, out NwbcBuiltInTheme baseTheme)
        {
            ThemeParameters customThemeParameters = new ThemeParameters();
            baseTheme = null;
            try
            {
                foreach (var rule in css.Rules)
                {
                    var resKey = rule.Class;

                    //handle metadata from UI5-migraion themes
                    if (resKey.StartsWith("sapThemeMetaData"))
                    {
                        // Rules whose class starts with "sapThemeMetaData" carry no resource value
                        // and are skipped.
                        continue;
                    }

                    // Handle specific rules
                    if (resKey.ToLowerInvariant().StartsWith("nwbc-branding-image"))
                    {
                        // Only attributes whose names and value types match are used. A "height"
                        // attribute whose value is not a Size is ignored, and its default of 0.0
                        // is kept.
                        var url = "";
                        var width = 0.0;
                        var height = 0.0;
                        var position = "";

                        foreach (var attribute in rule.Attributes)
                        {
                            if (attribute.Name.ToLowerInvariant().Equals("background-image") && attribute.Type == Attribute.ValueType.Image)
                            {
                                url = attribute.Value as string;
                            }
                            else if (attribute.Name.ToLowerInvariant().Equals("height") && attribute.Type == Attribute.ValueType.Size)
                            {
                                height = (double)attribute.Value;
                            }
                            else if (attribute.Name.ToLowerInvariant().Equals("width") && attribute.Type == Attribute.ValueType.Size)
                            {
                                width = (double)attribute.Value;
                            }
                            else if (attribute.Name.ToLowerInvariant().Equals("background-position"))
                            {
                                position = (string)attribute.Value;
                            }
                        }

                        // The cache key is themeRoot, a dash and the trimmed URL, the same format
                        // the background-image branch uses. For example, a root "R" and url "
                        // logo.png " give "R-logo.png". A relative themeRoot makes new Uri throw
                        // UriFormatException, which reaches the outer catch and ends parsing of
                        // the remaining rules.
                        if (url.IsSet() && !string.IsNullOrEmpty(themeRoot)) // url is not set no reason to make cache look up
                        {
                            // full cache key 
                            var cacheKey = themeRoot + "-" + url.Trim();
                            // Load cache meta data
                            CacheManager cacheManager = CacheManagerFactory.GetCacheManager(CacheManagerType.THEME_CACHE);
                            // The theme cache's metadata is loaded from disk before the entry is
                            // looked up, so entries written in earlier sessions are found.
                            cacheManager.LoadCache();
                            var cachedObject = cacheManager.GetCacheEntry(cacheKey);
                            string path = string.Empty;

                            // On a cache hit the branding image is set at once from the cached
                            // file. No download is started.
                            if (cacheManager.IsCacheFileExistsForEntry(cachedObject))
                            {
                                Log.Debug("The custom logo image has been loaded from Cache: " + cachedObject + "\n");
                                var filename = cacheManager.GetFileName(cachedObject);
                                BrandingImageData brandingData = new BrandingImageData();
                                {
                                    brandingData.Height = height;
                                    brandingData.Width = width;
                                    brandingData.Position = position;
                                    brandingData.FileLocation = filename;
                                    theme.BrandingImage = brandingData;
                                }
                            }
                            else
                            {
                                // An absolute URL is used as it is. A relative one is resolved
                                // against themeRoot with standard Uri rules: a root ending in "/"
                                // gets the path appended, otherwise the root's last segment is
                                // replaced.
                                var uriB = new Uri(url, UriKind.RelativeOrAbsolute);
                                //use for absolute path
                                Uri imageUri = string.IsNullOrEmpty(themeRoot) ? null : new Uri(themeRoot);
                                if (path != string.Empty)
                                {
                                    imageUri = new Uri(path, UriKind.Absolute);
                                }
                                else if (uriB.IsAbsoluteUri)
                                {
                                    imageUri = uriB;
                                }
                                else if (imageUri != null)
                                {
                                    imageUri = new Uri(imageUri, uriB);
                                }

                                // The image download runs asynchronously. The branding image is
                                // only set from the DownloadCompleted handler, after the file has
                                // been written to the cache.
                                if (imageUri != null)
                                {
                                    BitmapImage bitmapImage = new BitmapImage();
                                    try
                                    {
                                        bitmapImage.BeginInit();
                                        bitmapImage.UriSource = imageUri;
                                        bitmapImage.EndInit();
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Error("Failed to initialize download of custom logo image from URL:" + imageUri + " Exception: " + e.Message);
                                    }

                                    // Handlers are attached only while the image is downloading.
                                    if (bitmapImage.IsDownloading)
                                    {
                                        bitmapImage.DownloadFailed += (object sender, ExceptionEventArgs args) =>
                                        {
                                            Log.Error("Failed to download custom logo image from URL:" + imageUri + " Exception: " + args.ErrorException.Message);
                                        };
                                        bitmapImage.DecodeFailed += (object sender, ExceptionEventArgs args) =>
                                        {
                                            Log.Error("Failed to decode downloaded custom logo image from URL:" + imageUri + " Exception: " + args.ErrorException.Message);
                                        };
                                        // The image is written to the theme cache under the same
                                        // key the lookup above used. The new entry's file name
                                        // then becomes the branding image's location, so the next
                                        // parse of this CSS takes the cache-hit path.
                                        bitmapImage.DownloadCompleted += (object sender, System.EventArgs args) =>
                                        {
                                            Log.Verbose("Dowmload of custom logo completed - image downloaded from URL:" + imageUri);
                                            Log.Verbose("Updating cache with custom logo image with cacheKey=" + cacheKey);
                                            UpdateCache(bitmapImage, cacheKey, "", CacheManagerType.THEME_CACHE, 1);
                                            cachedObject = cacheManager.GetCacheEntry(cacheKey);
                                            var filename = cacheManager.GetFileName(cachedObject);
                                            BrandingImageData brandingData = new BrandingImageData();
                                            {
                                                brandingData.Height = height;
                                                brandingData.Width = width;
                                                brandingData.Position = position;
                                                brandingData.FileLocation = filename;
                                                theme.BrandingImage = brandingData;
                                            }
                                        };
                                    }
                                    else
                                    {
                                        Log.Error("Downloading of custom logo image didn't start... Need to clarify why :( Image URL is :" + imageUri);
                                    }
                                }
                            }
                        }
                    }
                    // Base type determination - enables us to add/overwrite different properties
                    // depending on what base theme is being used
                    else if (resKey.Equals("sapBaseThemeType"))
                    {
                        // Only the "background-image" attribute of this rule names the base theme.
                        // The value is compared case-sensitively, and an unknown value leaves
                        // baseTheme as it was.
                        foreach (var attribute in rule.Attributes)
                        {

                            if (attribute.Name == "background-image")
                            {
                                switch (attribute.Value as string)
                                {
                                    case "BlueCrystal":
                                        {
                                            baseTheme = _blueCrystalTheme;
                                            break;
                                        }
                                    case "HCB":
                                        {
                                            baseTheme = _hcbTheme;
                                            break;
                                        }
                                    case "Belize":
                                        {
                                            baseTheme = _belizeTheme;
                                            break;
                                        }
                                    // The Belize and Quartz high-contrast names share one base
                                    // theme. For example, "Quartz_HCW" selects _sapHcwTheme, which
                                    // RunsBelizeTheme and LoadStyles then treat as Belize.
                                    case "Belize_HCW":
                                    case "Quartz_HCW":
                                        {
                                            baseTheme = _sapHcwTheme;
                                            break;
                                        }
                                    case "Belize_HCB":
                                    case "Quartz_HCB":
                                        {
                                            baseTheme = _sapHcbTheme;
                                            break;
                                        }
                                    case "QuartzLight":
                                        {
                                            baseTheme = _quartzLightTheme;
                                            break;
                                        }
                                    case "QuartzDark":
                                        {
                                            baseTheme = _quartzDarkTheme;
                                            break;
                                        }
                                    case "Corbu":
                                        {
                                            baseTheme = _darkTheme;
                                            break;
                                        }
                                }
                            }
                        }
                        // baseTheme is not reset between rules, so a value found by an earlier
                        // "sapBaseThemeType" rule is still reported here.
                        if (baseTheme == null)
                        {
                            Log.Error("Base theme was not found! Custom theme will not be applied");
                        }
                        else
                        {
                            Log.Verbose("Base theme found: " + baseTheme);
                        }
                    }
                    else
                    {
                        // Both values live for the whole rule and carry across its attributes. An
                        // opacity can therefore combine with a colour given either before or after
                        // it; each combining step resets opacity to NaN.
                        double opacity = double.NaN; //Opacity 
                        object createdResource = null;

                        foreach (var element in rule.Attributes)
                        {
                            // resKey is reset for every attribute. Without this, a font suffix
                            // added for one attribute, such as "FontSize", would be stacked onto
                            // the key of the next.
                            resKey = rule.Class;

                            try
                            {
                                // A colour whose rule class is not a resource key is tried again
                                // with "TextColor" appended. For example, "sapFoo" falls back to
                                // "sapFooTextColor" when only that key exists.
                                if (element.Type == Attribute.ValueType.Color)
                                {
                                    bool containsKey = Application.Current.Resources.Contains(resKey);
                                    if (!containsKey)
                                    {
                                        if ((containsKey = Application.Current.Resources.Contains(resKey + "TextColor")))
                                        { //the item could be a sap, nwbc node or nwbc foreground color, etc...
                                            resKey += "TextColor";
                                        }
                                    }
                                    if (containsKey)
                                    {
                                        // The new value takes the type of the existing resource: a
                                        // SolidColorBrush resource gets a new brush and a Color
                                        // resource gets a Color. Resources of other types produce
                                        // nothing here.
                                        var res = Application.Current.Resources[resKey];
                                        // only porcesses have type "object"!!....
                                        new TypeSwitch()
                                        .Case<SolidColorBrush>((SolidColorBrush x) =>
                                        {
                                            createdResource = new SolidColorBrush((Color)element.Value);
                                            // Color also for Backgrounds - with opacity
                                            if (!double.IsNaN(opacity))
                                            {
                                                var s = createdResource as SolidColorBrush;
                                                if (s != null)
                                                {
                                                    var c = s.Color;
                                                    // An opacity in the range 0 to 1 becomes the alpha
                                                    // byte. For example, 0.5 * 255 = 127.5 is truncated
                                                    // to 127.
                                                    var newopacity = (byte)(opacity * 255);
                                                    c = Color.FromArgb(newopacity, c.R, c.G, c.B);
                                                    s.Color = c;
                                                }

                                                opacity = double.NaN; // finished - release opacit (for new color field)
                                            }
                                        })
                                        .Case((Color x) =>
                                        {
                                            createdResource = (Color)element.Value;
                                            // Color also for Backgrounds - with opacity
                                            if (!double.IsNaN(opacity))
                                            {
                                                var c = (Color)createdResource;
                                                var newopacity = (byte)(opacity * 255);
                                                c = Color.FromArgb(newopacity, c.R, c.G, c.B);
                                                createdResource = c;

                                                opacity = double.NaN; // finished - release opacit (for new color field)
                                            }
                                        }
                                        )
                                        .Switch(res);
                                    }
                                    else
                                    {
                                        Log.Verbose("ThemeCSS Parser: Couldn't find resource key='" + resKey + "' in App.Resources");
                                    }
                                }
                                else if (element.Type == Attribute.ValueType.Image)
                                {
                                    //custom for background-image
                                    if (element.Name.ToLowerInvariant().Equals("background-image"))
                                    {
                                        // Only "background-image" is handled. Other image-typed
                                        // attributes produce no resource.
                                        var url = element.Value as string;
                                        //CHECK FOR DATA STRING
                                        // BASE 64 ENCODED
                                        if (url.StartsWith("data:image"))
                                        {
                                            // Everything after the first comma of the data URL is
                                            // base64-decoded into an in-memory image. The image is
                                            // frozen and used in a tiled ImageBrush.
                                            var imageStringBytes = Convert.FromBase64String(url.Substring(url.IndexOf(',') + 1));
                                            BitmapImage src = new BitmapImage();
                                            src.BeginInit();
                                            src.StreamSource = new System.IO.MemoryStream(imageStringBytes);
                                            src.EndInit();
                                            src.Freeze();
                                            ImageBrush brush = new ImageBrush();
                                            brush.ImageSource = src;
                                            brush.TileMode = TileMode.Tile;
                                            createdResource = brush;
                                        }
                                        else if (url.StartsWith("data:text/plain"))
                                        {
                                            //not supported
                                            continue;
                                        }
                                        else
                                        {
                                            // Without a themeRoot, relative URLs cannot be
                                            // resolved and nothing is created, so external images
                                            // need a theme root.
                                            if (!String.IsNullOrEmpty(themeRoot))
                                            {
                                                BitmapImage bitmapImage;
                                                string cacheKey;
                                                // The completion handler below captures this
                                                // variable. resKey itself is reassigned for every
                                                // later attribute, so without this copy the handler
                                                // would store the image under the wrong key.
                                                var resource = resKey;
                                                string path;

                                                // full cache key
                                                cacheKey = themeRoot + "-" + url.Trim();

                                                // Load cache meta data
                                                CacheManager cacheManager = CacheManagerFactory.GetCacheManager(CacheManagerType.THEME_CACHE);
                                                cacheManager.LoadCache();
                                                NWBCCacheEntry cachedObject = cacheManager.GetCacheEntry(cacheKey);
                                                path = String.Empty;

                                                // When the image is already cached, path points to
                                                // the local file, and that file is preferred over
                                                // the URL when the image URI is chosen.
                                                if (cacheManager.IsCacheFileExistsForEntry(cachedObject))
                                                {
                                                    Log.Debug(" The Background Image has been loaded from Cache: \n" + cachedObject + "\n");
                                                    path = cacheManager.GetFileName(cachedObject);
                                                }
                                                // The URI is chosen in this order: the cached file,
                                                // then an absolute URL, then the URL resolved
                                                // against themeRoot.
                                                Uri uriB = new Uri(url, UriKind.RelativeOrAbsolute);
                                                Uri imageUri = String.IsNullOrEmpty(themeRoot) ? null : new Uri(themeRoot);
                                                if (path != String.Empty)
                                                {
                                                    imageUri = new Uri(path, UriKind.Absolute);
                                                }
                                                else if (uriB.IsAbsoluteUri)
                                                {
                                                    imageUri = uriB;
                                                }
                                                else if (imageUri != null)
                                                {
                                                    imageUri = new Uri(imageUri, uriB);
                                                }

                                                if (imageUri != null)
                                                {
                                                    bitmapImage = new BitmapImage();
                                                    bitmapImage.BeginInit();
                                                    bitmapImage.UriSource = imageUri;
                                                    bitmapImage.EndInit();

                                                    // The brush is created at once only for a cached
                                                    // local file that can be frozen. A freshly requested
                                                    // remote image is still downloading and takes the
                                                    // event path.
                                                    if (bitmapImage.CanFreeze && path != String.Empty) // indext that download was finish.
                                                    {
                                                        bitmapImage.Freeze();
                                                        var imageBrush = new ImageBrush();
                                                        imageBrush.ImageSource = bitmapImage;
                                                        imageBrush.TileMode = TileMode.Tile;
                                                        createdResource = imageBrush;
                                                    }
                                                    // udapte cache and with confirmation
                                                    else if (bitmapImage.IsDownloading)
                                                    {
                                                        // Download failed
                                                        bitmapImage.DownloadFailed += delegate (object sender, ExceptionEventArgs e)
                                                        {
                                                        };
                                                        // Decode failed
                                                        bitmapImage.DecodeFailed += delegate (object sender, ExceptionEventArgs e)
                                                        {
                                                        };
                                                        // Download completed
                                                        bitmapImage.DownloadCompleted += delegate (object sender, System.EventArgs e)
                                                        {
                                                            // This handler runs after getCustomThemeParameters
                                                            // has returned. It adds the brush to the same
                                                            // dictionary object that ParseCustomTheme stored as
                                                            // _customThemeParameterSet, and also writes it
                                                            // straight into the application resources.
                                                            var imageBrush = new ImageBrush();
                                                            imageBrush.TileMode = TileMode.Tile;
                                                            imageBrush.ImageSource = bitmapImage;
                                                            createdResource = imageBrush;

                                                            //add to custom custom theme parameters collection if not already done in previous step
                                                            if (createdResource != null && !customThemeParameters.ContainsKey(resource))
                                                            {
                                                                customThemeParameters.Add(resource, createdResource);
                                                            }
                                                            else if (createdResource != null)
                                                            {
                                                                Log.Error("The item with the same key=" + resource + " has already been added");
                                                            }

                                                            ThemeParameters cachedThemeParms = null;

                                                            // The original value of the resource is saved per
                                                            // base theme of the current backend theme, creating
                                                            // that base theme's set on first use. It is saved
                                                            // only once per key, so a later download for the
                                                            // same key does not overwrite it.
                                                            if (_currentTheme is BackendTheme)
                                                            {
                                                                if (_originalThemeParameterSets.ContainsKey((_currentTheme as BackendTheme).BaseTheme))
                                                                {
                                                                    cachedThemeParms = _originalThemeParameterSets[(_currentTheme as BackendTheme).BaseTheme];
                                                                }
                                                                else
                                                                {

                                                                    cachedThemeParms = new ThemeParameters();
                                                                    _originalThemeParameterSets.Add((_currentTheme as BackendTheme).BaseTheme, cachedThemeParms);
                                                                }
                                                            }

                                                            // The value is written only if the resource already
                                                            // exists, mirroring ApplyBackendTheme. The image is
                                                            // then saved to the theme cache so that a later
                                                            // parse finds it locally.
                                                            var res = Application.Current.Resources.Contains(resource) ? Application.Current.Resources[resource] : null;
                                                            if (res != null)
                                                            {
                                                                if (cachedThemeParms != null && !cachedThemeParms.ContainsKey(resource))
                                                                {
                                                                    cachedThemeParms.Add(resource, res); //backup original custom theme               
                                                                }

                                                                Application.Current.Resources[resource] = customThemeParameters[resource];
                                                            }
                                                            //Save background image to cache
                                                            UpdateCache(bitmapImage, cacheKey, "", CacheManagerType.THEME_CACHE, 1);
                                                        };
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {

                                    // Non-colour, non-image attributes. opacity is remembered for
                                    // the colour steps, and font-family, font-size, font-weight
                                    // and font-style are redirected to suffixed keys. For example,
                                    // rule "sapFont" with font-size targets "sapFontFontSize".
                                    string attributeName = element.Name.ToLowerInvariant();

                                    // A remembered opacity is not a resource value itself. While
                                    // it is pending, the conversion block below is skipped.
                                    if (attributeName.Equals("opacity") && element.Type == Attribute.ValueType.Size)
                                        opacity = (double)element.Value;

                                    //Type=FontFamily
                                    if (attributeName.Equals("font-family"))
                                        resKey += "FontFamily";
                                    //Type=Size 
                                    else if (attributeName.Equals("font-size"))
                                        resKey += "FontSize";
                                    //Type=FontWeight
                                    else if (attributeName.Equals("font-weight"))
                                        resKey += "FontWeight";
                                    // Type=FontSTyle
                                    else if (attributeName.Equals("font-style"))
                                        resKey += "FontStyle";

                                    // The converter is picked by the type of the existing
                                    // resource, so a CSS value is only accepted in the form that
                                    // resource already has. For example, a double resource only
                                    // takes a Size value, and any other attribute type leaves it
                                    // untouched.
                                    if (double.IsNaN(opacity) && Application.Current.Resources.Contains(resKey))
                                    {
                                        var res = Application.Current.Resources[resKey];

                                        // FontWeight, FontStyle and FontFamily are parsed from the
                                        // value's text with the invariant-culture WPF converters.
                                        new TypeSwitch()
                                        .Case<FontWeight>((FontWeight x) =>
                                        {
                                            var obj = new FontWeightConverter().ConvertFromInvariantString(element.Value.ToString());
                                            if (obj != null)
                                            {
                                                createdResource = (FontWeight)obj;
                                            }
                                        })
                                        .Case<double>((double x) =>
                                        {
                                            if (element.Type == Attribute.ValueType.Size)
                                            {
                                                createdResource = (double)element.Value;
                                            }
                                        })
                                        .Case<FontStyle>((FontStyle x) =>
                                        {
                                            var obj = new FontStyleConverter().ConvertFromInvariantString(element.Value.ToString());
                                            if (obj != null)
                                            {
                                                createdResource = (FontStyle)obj;
                                            }
                                            // The font style can be normal, italic (normally cursive), or oblique (normally sloped roman). Sloped roman is a font style that is similar to italic; however, the difference is that italic is a separate font face that contains slightly different design patterns. The slanted font style simply slants the Normal typeface, using the FontStyle property.
                                        })
                                        .Case((FontFamily x) =>
                                        {
                                            createdResource = (FontFamily)new FontFamilyConverter().ConvertFromInvariantString(element.Value.ToString());
                                        })
                                        .Switch(res);

                                        // Font values are stored at once under their suffixed key,
                                        // and a repeated key replaces the earlier value.
                                        if (createdResource != null)
                                        {
                                            if (customThemeParameters.ContainsKey(resKey))
                                            {
                                                Log.Debug("The item with the same key=" + resKey + " has already been added. Overriding value.");
                                                customThemeParameters[resKey] = createdResource;
                                            }
                                            else
                                            {
                                                customThemeParameters.Add(resKey, createdResource);
                                            }
                                        }
                                    }
                                    else if (double.IsNaN(opacity))
                                    {
                                        Log.Verbose("ThemeCSS Parser: Couldn't find resource key='" + resKey + "' in App.Resources");
                                    }
                                }
                                // This folds a pending opacity into a colour already created for
                                // this rule. For example, colour then opacity 0.5 gives an alpha
                                // of 127. If the key is already stored, that entry is updated in
                                // place and createdResource is cleared so the rule's final step
                                // does not add it again.
                                if (createdResource != null && !double.IsNaN(opacity))
                                {
                                    if (createdResource is SolidColorBrush)
                                    {
                                        Color c = (createdResource as SolidColorBrush).Color;
                                        // The alpha value comes from the same truncating byte
                                        // conversion as in the colour branch.
                                        var newopacity = (byte)(opacity * 255);
                                        c = Color.FromArgb(newopacity, c.R, c.G, c.B);
                                        if (customThemeParameters.ContainsKey(resKey))
                                        {
                                            customThemeParameters[resKey] = new SolidColorBrush(c);
                                            createdResource = null;
                                        }
                                        else
                                        {
                                            createdResource = new SolidColorBrush(c);
                                        }
                                        opacity = double.NaN;
                                    }
                                    else if (createdResource is Color)
                                    {
                                        Color c = (Color)createdResource;
                                        var newopacity = (byte)(opacity * 255);
                                        c = Color.FromArgb(newopacity, c.R, c.G, c.B);
                                        if (customThemeParameters.ContainsKey(resKey))
                                        {
                                            customThemeParameters[resKey] = c;
                                            createdResource = null;
                                        }
                                        else
                                        {
                                            createdResource = c;
                                        }
                                        opacity = double.NaN;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Log.LogException(e, "Failed to Parse parameter with Key:" + resKey);
                            }
                        }
                        // At the end of each rule, the last created value is stored under resKey
                        // as set by the rule's last attribute. A key already present is
                        // overwritten and logged.
                        if (createdResource != null)
                        {
                            if (customThemeParameters.ContainsKey(resKey))
                            {
                                Log.Debug("The item with the same key=" + resKey + " has already been added. Overriding value.");
                                customThemeParameters[resKey] = createdResource;
                            }
                            else
                            {
                                customThemeParameters.Add(resKey, createdResource);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Ends all remaining rules. The parameters gathered so far, and any base theme
                // already found, are still handed back.
                Log.LogException(e, "Failed to Parse Theme css");
            }
            // The same dictionary object is also captured by any pending image-download handlers,
            // which may add entries to it later.
            return customThemeParameters;
        }

        internal void SwitchToStandardTheme(string themeId)
        {
            // The ThemeId must match exactly, including case, and backend themes are skipped. The
            // BELIZE_HCB and BELIZE_HCW aliases are not ThemeIds of any theme in the list.
            foreach (var theme in Themes)
            {
                if (theme.ThemeId.Equals(themeId) && !(theme is BackendTheme))//do not switch to backendtheme
                {
                    SwitchTheme(theme);
                    return;
                }
            }
            // Any id that did not match, such as "belize" in lower case or "BELIZE_HCB", switches
            // to the default Quartz theme.
            SwitchTheme(_defaultTheme);
        }

        /// <summary>
        /// Adds a new custom theme to the cache
        /// </summary>
        /// <param name="content">RGB Content to be stored</param>
        /// <param name="cacheKey">cacheKey
        /// I: ID of Cache entry -> keep unique so always add SID
        /// e.g. "client;username;flavor"
        /// </param>
        public string UpdateCache(BitmapImage content, string cacheKey, string timeStamp, CacheManagerType type, int month)
        {
            // Returns the cached file name. A null image returns an empty string and leaves the
            // cache untouched.
            var filename = "";
            if (content == null)
                return filename;
            var cacheManager = CacheManagerFactory.GetCacheManager(type, true, 0);
            var existingEntry = cacheManager.GetCacheEntry(cacheKey);
            var expiration = DateTime.Now.AddMonths(month);

            // A new entry is written when none exists, when its file is missing, or when the
            // timestamp differs. The callers in this class pass "", so an existing entry with an
            // empty timestamp and a file present is reused.
            if (existingEntry == null || !cacheManager.IsCacheFileExistsForEntry(existingEntry) || timeStamp != existingEntry.serverTimeStamp)
            {
                NWBCCacheEntry newEntry = new NWBCCacheEntry();
                newEntry.serverTimeStamp = timeStamp;
                newEntry.id = cacheKey;
                newEntry.type = NWBCCacheType.THEME;
                newEntry.expirationDate = expiration.ToString("yyyyMMddHHmmss");
                filename = cacheManager.AddContent(newEntry, "", content, false);
            }
            else
            {
                // A reused entry only has its type and expiration refreshed. The expiration is now
                // plus month months, formatted "yyyyMMddHHmmss".
                existingEntry.type = NWBCCacheType.THEME;
                existingEntry.expirationDate = expiration.ToString("yyyyMMddHHmmss");
                filename = existingEntry.fileName;
            }
            // The metadata is saved in both branches, so a refreshed expiration is also persisted.
            cacheManager.SaveAll();
            return filename;
        }

        internal void RemoveCachedTheme()
        {
            // Removes the restored theme from both the list and the upper-cased id map, keeping
            // the two in step.
            if (RestoredCachedTheme != null)
            {
                _themes.Remove(RestoredCachedTheme);
                _themeToThemeId.Remove(RestoredCachedTheme.ThemeId.ToUpperInvariant());
                RestoredCachedTheme = null;
            }
        }

        internal void RemoveCachedThemeIfChangedOrNotExisting(List<BackendTheme> allThemes)
        {
            if (RestoredCachedTheme != null)
            {
                var currentTheme = (BackendTheme)null;

                // Ids are compared case-insensitively. The restored theme is dropped if the
                // backend no longer lists it, or if its theme root URL changed, compared
                // case-insensitively.
                foreach (var theme in allThemes)
                {
                    if (theme.ThemeId.ToUpperInvariant().Equals(RestoredCachedTheme.ThemeId.ToUpperInvariant()))
                    {
                        currentTheme = theme;
                        break;
                    }
                }

                var themeObsolete = currentTheme == null;

                // A changed root means the cached copy belongs to different theme files, so it is
                // treated as outdated.
                if (currentTheme != null && !currentTheme.ThemeRootUrl.ToLowerInvariant().Equals(RestoredCachedTheme.ThemeRootUrl.ToLowerInvariant()))
                {
                    themeObsolete = true;
                }

                if (themeObsolete)
                {
                    _themes.Remove(RestoredCachedTheme);
                    _themeToThemeId.Remove(RestoredCachedTheme.ThemeId.ToUpperInvariant());
                    RestoredCachedTheme = null;
                }
            }
        }

        public void AddCustomThemes(List<BackendTheme> allThemes)
        {
            // Order matters here. The restored cached theme is first kept or dropped, and all
            // other backend themes from earlier are removed. Only after that are the incoming
            // themes added.
            RemoveCachedThemeIfChangedOrNotExisting(allThemes);
            RemoveBackendThemesFromPreviousSession();
            List<BackendTheme> customThemesToAdd = new List<BackendTheme>();
            foreach (var item in allThemes)
            {
                // Ids already in the map are skipped. That covers a restored cached theme that was
                // kept, a duplicate inside the incoming list, and any id that collides with a
                // built-in theme or alias.
                if (!_themeToThemeId.ContainsKey(item.ThemeId.ToUpperInvariant()))
                {
                    _themeToThemeId.Add(item.ThemeId.ToUpperInvariant(), item);
                    customThemesToAdd.Add(item);
                }
            }
            if (customThemesToAdd.Count > 0)
            {
                // The new themes go ahead of everything else, in the order given. For example,
                // incoming [A,B] makes the list start A, B, followed by any kept restored theme
                // and then the built-in themes.
                _themes.InsertRange(0, customThemesToAdd);
            }
        }

        public void RemoveBackendThemesFromPreviousSession()
        {
            // Matching themes are collected first and removed afterwards, because changing _themes
            // while enumerating it would throw InvalidOperationException. The map entries can be
            // removed inside the loop because the map is not being enumerated.
            List<Theme> themesToBeRemoved = new List<Theme>();
            foreach (var item in _themes)
            {
                if (item is BackendTheme && item != RestoredCachedTheme)
                {
                    themesToBeRemoved.Add(item);
                    _themeToThemeId.Remove(item.ThemeId.ToUpperInvariant());
                }
            }
            // Every backend theme except the restored cached one is removed from both the list and
            // the map.
            if (themesToBeRemoved.Count > 0)
            {
                foreach (var item in themesToBeRemoved)
                {
                    _themes.Remove(item);
                }
            }
        }

        public void RemoveBackendThemesOnLogOff()
        {
            List<Theme> themesToBeRemoved = new List<Theme>();
            foreach (var item in _themes)
            {
                // The current theme is kept even if it is a backend theme, so CurrentTheme never
                // refers to a theme missing from the list.
                if (item is BackendTheme && item != CurrentTheme)
                {
                    themesToBeRemoved.Add(item);
                    _themeToThemeId.Remove(item.ThemeId.ToUpperInvariant());
                }
            }
            if (themesToBeRemoved.Count > 0)
            {
                foreach (var item in themesToBeRemoved)
                {
                    _themes.Remove(item);
                }
            }

            // Logging off also resets the mode to All and the default theme id to an empty string
            // rather than null.
            UseThemesMode = UseThemes.All;
            DefaultThemeIdFromSystemInfo = String.Empty;
        }

        public void AddCustomTheme(BackendTheme theme)
        {

            // A theme whose upper-cased id is already registered, including any built-in id or
            // alias, is ignored. Otherwise the theme goes first in the list.
            if (!_themeToThemeId.ContainsKey(theme.ThemeId.ToUpperInvariant()))
            {
                _themes.Insert(0, theme);
                _themeToThemeId.Add(theme.ThemeId.ToUpperInvariant(), theme);
            }
        }

        /// <summary>
        /// Theme ID given via the DEFAULTTHEME parameter, in upper case.
        /// </summary>
        internal String DefaultThemeIdFromSystemInfo { get; set; }
    }


}
