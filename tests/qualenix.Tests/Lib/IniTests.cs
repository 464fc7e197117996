/*
 * Writes settings of several kinds to a fresh INI file under a random name, disposes it, and reads
 * them back through a second instance. This means values must reach the file, not just stay in
 * memory; the file is deleted at the end. A second test checks an option read through
 * Common.CheckParam: it returns its default, is listed in the PARAMS section, and reads true once
 * saved.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace qualenix.Tests.Lib
{
    public class IniTests
    {
        [Fact]
        public void SettingsWrittenAreReadBackFromTheFile()
        {
            string name = Path.Combine("Tests", Guid.NewGuid().ToString("N"));
            string file;
            using (INI ini = new INI(name))
            {
                file = ini.FileName;
                ini.Write("SETTINGS", "Skin", "Blue");
                ini.Write("MainForm", "W", 640);
                ini.Write("SETTINGS", "FullScreen", true);
                ini.Write("ICONS", "item1", new object[] { new Point(3, 4), "Caption", "Host", "Open" });
                // Offline, an icon writes only its position; the other parts keep their values.
                ini.Write("ICONS", "item1", new object[] { new Point(5, 6) });
                ini.Write("RECENTLY", "cls", "Label", 1);
                ini.Set("cls.0", "2024*");
                ini.AddRecent("RECENT", "a");
                ini.AddRecent("RECENT", "b");
                // Re-adding a leaves no duplicate, and the list read back is a, b.
                ini.AddRecent("RECENT", "a");
                ini.Write("TMP", "x", 1);
                ini.ClearSection("TMP");
            }
            try
            {
                using (INI ini = new INI(name))
                {
                    Assert.Equal("Blue", ini.ReadString("SETTINGS", "Skin"));
                    Assert.Equal(640, ini.ReadInt("MainForm", "W", 0));
                    // H was never written, so the default 33 comes back.
                    Assert.Equal(33, ini.ReadInt("MainForm", "H", 33));
                    Assert.True(ini.ReadBool("SETTINGS", "FullScreen"));
                    Assert.Equal(new Point(5, 6), new PointConverter().ConvertFromInvariantString(ini.ReadArrayValue("ICONS", "item1", 0)));
                    Assert.Equal("Open", ini.ReadArrayValue("ICONS", "item1", 3));
                    // The value written with index 1 reads back as a two-part array: an empty
                    // first part, then Label.
                    Assert.Equal(new[] { "", "Label" }, ini.ReadArray("RECENTLY", "cls", null));
                    Assert.Equal("2024*", ini.ReadString("cls.0", "ПАКЕТ НЕ ВЫБРАН!!!"));
                    Assert.Equal("ПАКЕТ НЕ ВЫБРАН!!!", ini.ReadString("cls.1", "ПАКЕТ НЕ ВЫБРАН!!!"));
                    Assert.Equal(new[] { "a", "b" }, ini.GetRecent("RECENT"));
                    Assert.Empty(ini.ReadSection("TMP"));
                }
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void AnOptionReadsItsDefaultUntilSavedAndIsListedForTheOptionsDialog()
        {
            string path = "Tests/" + Guid.NewGuid().ToString("N");
            try
            {
                Assert.False(Common.CheckParam(path, false));
                Assert.Contains(path, Common.SettingsINI.ReadSection("PARAMS"));
                Common.SaveSetting(path, true);
                Assert.True(Common.CheckParam(path, false));
            }
            finally
            {
                // The option is removed from PARAMS afterwards, because the settings file is
                // shared and outlives the test.
                Common.SettingsINI.RemoveValue("PARAMS", path);
            }
        }
    }
}
