/*
 * Checks the write-then-reload rule of the config store against a fresh database from
 * TestConf.Use. Set, Disable and Enable each report 1, but their effect becomes visible through
 * Get_ConfigValue only after Reload_ConfigKeyValMap.
 */
using com.rallarex.working;
using Xunit;

namespace MesService.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void SetReloadDisableAndEnableAKey()
        {
            TestConf.Use();
            Assert.Equal("1", MesContext.Get_ConfigValue("MesEngine_Start"));

            Assert.Equal(1, MesContext.Set_ConfigValue("默认设置", "Line", "A1"));
            Assert.Equal(1, MesContext.Set_ConfigValue("默认设置", "MesEngine_Start", "0"));
            // Reads still come from the map loaded before, so the new key is absent and the old
            // value 1 remains until the reload.
            Assert.Null(MesContext.Get_ConfigValue("Line"));
            Assert.Equal("1", MesContext.Get_ConfigValue("MesEngine_Start"));

            MesContext.Reload_ConfigKeyValMap();
            Assert.Equal("A1", MesContext.Get_ConfigValue("Line"));
            Assert.Equal("0", MesContext.Get_ConfigValue("MesEngine_Start"));

            Assert.Equal(1, MesContext.Set_ConfigValue("默认设置", "Line", "B2"));
            // After the reload a disabled key reads as null. Enabling it brings back B2, the value
            // set before disabling, so disabling keeps the stored value.
            Assert.Equal(1, MesContext.Disable_ConfigValue("Line"));
            MesContext.Reload_ConfigKeyValMap();
            Assert.Null(MesContext.Get_ConfigValue("Line"));

            Assert.Equal(1, MesContext.Enable_ConfigValue("Line"));
            MesContext.Reload_ConfigKeyValMap();
            Assert.Equal("B2", MesContext.Get_ConfigValue("Line"));
        }
    }
}
