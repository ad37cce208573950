/*
 * Tests for CleanUpEngine and Localization that build throwaway folder trees under the temp
 * directory, point a fresh engine at them through its public list fields and flags, run one engine
 * method, and compare the outcome with expected paths or file contents. The helpers create a
 * unique root, write files together with their parent folders, and sort string lists ordinally so
 * comparisons don't depend on enumeration order. Tests that change process-wide state, such as
 * USERPROFILE or the thread culture, save it first and restore it in a finally block. Each temp
 * tree is deleted recursively afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace D5CCeanUpTool.Tests
{
    public class CleanUpEngineTests
    {
        static string NewTempDir()
        {
            // The "N" format gives 32 hex digits with no dashes, so each call gets its own folder
            // name.
            var dir = Path.Combine(Path.GetTempPath(), "cleanup-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static void Touch(string root, string relative, string text = "")
        {
            var path = Path.Combine(root, relative);
            // Missing parent folders are created first, since WriteAllText fails when the target
            // folder doesn't exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        static List<string> Sorted(IEnumerable<string> items)
        {
            // Ordinal comparison keeps the order independent of the current culture, which another
            // test in this class changes.
            return items.OrderBy(s => s, StringComparer.Ordinal).ToList();
        }

        [Fact]
        public void PopulateListsListsOnlyThePluginItemsThatExist()
        {
            var tmp = NewTempDir();
            try
            {
                // The fixture mixes plugin items, unrelated neighbours that must never be listed,
                // and shared items that are expected only when mRemoveShared is set.
                var install = Path.Combine(tmp, "3ds Max 2024");
                Touch(install, @"Plugins\D5Plugin.dll");
                Touch(install, @"Plugins\Other.dll");
                Touch(install, @"python\Lib\site-packages\d5c_sync.py");
                Touch(install, @"python\Lib\site-packages\other.py");
                // Expected directory paths keep their trailing backslash, and the assertions
                // compare strings exactly, so the engine's directory entries must end the same
                // way.
                Directory.CreateDirectory(Path.Combine(install, @"d5c\"));
                Directory.CreateDirectory(Path.Combine(install, @"python\Lib\site-packages\other\"));
                Touch(install, @"Plugins\SketchUpAPI.dll");
                Directory.CreateDirectory(Path.Combine(install, @"python\Lib\site-packages\numpy\"));

                var profile = Path.Combine(tmp, "2024 - 64bit");
                // Only the profile root is handed to the engine, so it has to search the language
                // folder beneath it to find the macro and config files.
                var language = Path.Combine(profile, "ENU");
                Touch(language, @"usermacros\MELVONIA Converter-d5c_sync.mcr");
                Touch(language, @"usermacros\Other-macro.mcr");
                Touch(language, @"en-US\plugcfg\MaxToSkp.cfg");
                Touch(language, @"en-US\plugcfg\Other.cfg");

                var pluginFiles = new List<string>()
                {
                    Path.Combine(install, @"Plugins\D5Plugin.dll"),
                    Path.Combine(install, @"python\Lib\site-packages\d5c_sync.py"),
                    Path.Combine(language, @"usermacros\MELVONIA Converter-d5c_sync.mcr"),
                    Path.Combine(language, @"en-US\plugcfg\MaxToSkp.cfg"),
                };
                var pluginDirs = new List<string>() { Path.Combine(install, @"d5c\") };

                // The same tree serves both passes, so the test relies on PopulateLists only
                // listing items and not deleting them; a new engine per pass keeps lists from the
                // first pass out of the second.
                foreach (var removeShared in new[] { false, true })
                {
                    var engine = new CleanUpEngine();
                    engine.mMaxInstallPaths.Add(install);
                    engine.mMaxUserProfilePaths.Add(profile);
                    engine.mRemoveShared = removeShared;

                    engine.PopulateLists();

                    // Copies keep the base expectations unchanged when the shared extras are
                    // added.
                    var files = new List<string>(pluginFiles);
                    var dirs = new List<string>(pluginDirs);
                    if (removeShared)
                    {
                        files.Add(Path.Combine(install, @"Plugins\SketchUpAPI.dll"));
                        dirs.Add(Path.Combine(install, @"python\Lib\site-packages\numpy\"));
                    }
                    Assert.Equal(Sorted(files), Sorted(engine.mFilesToRemove));
                    Assert.Equal(Sorted(dirs), Sorted(engine.mDirsToRemove));
                }
            }
            finally
            {
                // The recursive delete runs even when an assertion throws.
                Directory.Delete(tmp, true);
            }
        }

        [Fact]
        public void FindUserProfilePathsListsEachFolderUnderTheProfileRoot()
        {
            var tmp = NewTempDir();
            // If USERPROFILE was unset, saved is null and restoring it removes the variable again.
            var saved = Environment.GetEnvironmentVariable("USERPROFILE");
            try
            {
                Environment.SetEnvironmentVariable("USERPROFILE", tmp);
                // With no base folder present, the engine is expected to return an empty list.
                var none = new CleanUpEngine();
                none.FindUserProfilePaths();
                Assert.Empty(none.mMaxUserProfilePaths);

                // Each direct subfolder of this base becomes one profile path, as the two folders
                // created here show.
                var baseDir = Path.Combine(tmp, @"AppData\Local\Autodesk\3dsMax");
                Directory.CreateDirectory(Path.Combine(baseDir, "2023 - 64bit"));
                Directory.CreateDirectory(Path.Combine(baseDir, "2024 - 64bit"));
                var engine = new CleanUpEngine();
                engine.FindUserProfilePaths();

                // Only folder names are compared, because the full paths depend on the random temp
                // root.
                Assert.Equal(new[] { "2023 - 64bit", "2024 - 64bit" }, Sorted(engine.mMaxUserProfilePaths.Select(Path.GetFileName)));
                Assert.All(engine.mMaxUserProfilePaths, p => Assert.True(Directory.Exists(p)));
            }
            finally
            {
                Environment.SetEnvironmentVariable("USERPROFILE", saved);
                Directory.Delete(tmp, true);
            }
        }

        const string Overlay = @"UI\MaxActionItemsOverlay.xml";
        const string Menu = @"UI\Workspaces\usersave\Workspace1__usersave__.mnux";

        /// <summary>
        /// Each file holds the named entry and one unrelated entry, so a test can check that only
        /// the named one is removed; withMenu false leaves out the menu file.
        /// </summary>
        static void WriteMenuFiles(string language, string culture, string name, bool withMenu)
        {
            Touch(language, culture + @"\" + Overlay,
                "<Actions><ActionItems><Item Name=\"" + name + "\" /><Item Name=\"Other Action\" /></ActionItems></Actions>");
            if (withMenu)
            {
                Touch(language, culture + @"\" + Menu,
                    "<ADSK_MNU><MenuManager><Menu title=\"" + name + "\" /><Menu title=\"Other Menu\" /></MenuManager></ADSK_MNU>");
            }
        }

        static void AssertEdited(string path, string name, string other)
        {
            Assert.DoesNotContain(name, File.ReadAllText(path));
            Assert.Contains(other, File.ReadAllText(path));
            // The .bak sibling must still hold the original text, so the engine is expected to
            // back up each file before rewriting it.
            Assert.Contains(name, File.ReadAllText(path + ".bak"));
        }

        [Fact]
        public void TryRemoveMenuRemovesOnlyTheConverterEntries()
        {
            var tmp = NewTempDir();
            try
            {
                var profile = Path.Combine(tmp, "2024 - 64bit");
                var enu = Path.Combine(profile, "ENU");
                var chs = Path.Combine(profile, "CHS");
                // This profile has an overlay but no menu file, so the engine must still edit the
                // overlay when the menu file is missing.
                var noMenuProfile = Path.Combine(tmp, "2023 - 64bit");
                var noMenu = Path.Combine(noMenuProfile, "ENU");
                WriteMenuFiles(enu, "en-US", "MELVONIA Converter", true);
                // A second language folder with its own culture subfolder and localized entry name
                // is checked alongside the English one.
                WriteMenuFiles(chs, "zh-CN", "MELVONIA 转换器", true);
                // This profile uses another spelling of the entry name, which is also expected to
                // be removed.
                WriteMenuFiles(noMenu, "en-US", "MELVONIA Convertor", false);

                var engine = new CleanUpEngine();
                engine.mMaxUserProfilePaths.Add(profile);
                engine.mMaxUserProfilePaths.Add(noMenuProfile);
                engine.mRemoveMenu = true;

                engine.TryRemoveMenu();

                AssertEdited(Path.Combine(enu, @"en-US\" + Overlay), "MELVONIA Converter", "Other Action");
                AssertEdited(Path.Combine(enu, @"en-US\" + Menu), "MELVONIA Converter", "Other Menu");
                AssertEdited(Path.Combine(chs, @"zh-CN\" + Overlay), "MELVONIA 转换器", "Other Action");
                AssertEdited(Path.Combine(chs, @"zh-CN\" + Menu), "MELVONIA 转换器", "Other Menu");
                AssertEdited(Path.Combine(noMenu, @"en-US\" + Overlay), "MELVONIA Convertor", "Other Action");
            }
            finally
            {
                Directory.Delete(tmp, true);
            }
        }

        [Fact]
        public void GetStringGivesEnglishTextOrTheNotFoundMarker()
        {
            // The culture is per thread, so it is restored to avoid changing string lookups for
            // later tests on this thread.
            var saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                Assert.Equal("Next", Localization.GetString("IDS_NEXT"));
                // An unknown key returns this marker text instead of throwing or returning null.
                Assert.Equal("STRING_NOT_FOUND", Localization.GetString("IDS_NO_SUCH_KEY"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }
    }
}
