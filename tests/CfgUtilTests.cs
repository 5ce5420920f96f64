/*
 * Checks that AppsInLightMode reads the AppsUseLightTheme DWORD under CfgUtil.PersonalizeKey in
 * HKCU: 0 means dark, 1 light, and a missing value counts as light.
 */
using com.sap.nw.nwbc.config;
using Microsoft.Win32;
using Xunit;

namespace UiUtil.Tests
{
    public class CfgUtilTests
    {
        [Fact]
        public void AppsInLightModeFollowsWindowsAppModeAndIsLightWhenUnset()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(CfgUtil.PersonalizeKey))
            {
                // The user's own value is kept so the finally block can write it back; if there
                // was none, the test leaves the value deleted.
                var saved = key.GetValue("AppsUseLightTheme");
                try
                {
                    key.SetValue("AppsUseLightTheme", 0, RegistryValueKind.DWord);
                    Assert.False(CfgUtil.AppsInLightMode());

                    key.SetValue("AppsUseLightTheme", 1, RegistryValueKind.DWord);
                    Assert.True(CfgUtil.AppsInLightMode());

                    key.DeleteValue("AppsUseLightTheme");
                    Assert.True(CfgUtil.AppsInLightMode());
                }
                finally
                {
                    if (saved != null)
                    {
                        key.SetValue("AppsUseLightTheme", saved, RegistryValueKind.DWord);
                    }
                }
            }
        }
    }
}
