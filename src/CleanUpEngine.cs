/*
 * Finds 3ds Max installations and per-user 3ds Max profile folders, then builds and carries out a
 * deletion list of plugin files, scripts, macros and folders. The pages drive it through one
 * shared instance in a fixed order. FindAll fills the install and profile lists, and the selection
 * page prunes them. PopulateLists turns the surviving paths into concrete file and folder lists.
 * The finish page calls TryRemoveMenu when mRemoveMenu is set, then TryCleanUp. The two flags must
 * be set before the step that reads them: mRemoveShared before PopulateLists, and mRemoveMenu
 * before the finish page loads.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace D5CCeanUpTool
{
    class CleanUpEngine
    {
        /// <summary>
        /// Shared instance created by the main window on load; every page reads and mutates this
        /// one object.
        /// </summary>
        public static CleanUpEngine Instance;

        /// <summary>
        /// Install roots found by FindAll; the selection page removes unchecked ones before
        /// PopulateLists reads the list.
        /// </summary>
        public List<string> mMaxInstallPaths = new List<string>();
        /// <summary>
        /// Per-version profile folders under the user's local Autodesk 3dsMax folder.
        /// </summary>
        public List<string> mMaxUserProfilePaths = new List<string>();
        /// <summary>
        /// Absolute paths queued by PopulateLists; only paths that existed when queued are added.
        /// </summary>
        public List<string> mFilesToRemove = new List<string>();
        /// <summary>
        /// Absolute folder paths queued by EnumMaxPathItems; each is deleted recursively by
        /// TryCleanUp.
        /// </summary>
        public List<string> mDirsToRemove = new List<string>();
        /// <summary>
        /// Set from the report page check box; the finish page reads it to decide whether
        /// TryRemoveMenu runs.
        /// </summary>
        public bool mRemoveMenu = false;
        /// <summary>
        /// Set from the selection page check box; EnumMaxPathItems reads it, so it must be set
        /// before PopulateLists runs.
        /// </summary>
        public bool mRemoveShared = false;

        /// <summary>
        /// Accepts a folder only if it holds both 3dsmax.exe and a Plugins subfolder, so stray or
        /// partial folders are not treated as installs.
        /// </summary>
        bool VerifyInstallPath(string path)
        {
            var exePath = Path.Combine(path, "3dsmax.exe");
            var pluginsPath = Path.Combine(path, "Plugins");
            if (File.Exists(exePath) && Directory.Exists(pluginsPath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads each version subkey under HKLM SOFTWARE\Autodesk\3dsMax and adds its Location
        /// value when that value passes VerifyInstallPath and is not already listed.
        /// </summary>
        public void FindMaxByRegistry()
        {
            // A 32-bit process is stopped here with a message before any registry read.
            if (!Environment.Is64BitProcess)
            {
                MessageBox.Show("Do not support 32-bit operating system.");
                Application.Current.Shutdown();
            }

            RegistryKey rkBase = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Autodesk\3dsMax");
            if (rkBase == null)
            {
                return;
            }
            // Returns early when the subkey name list is null.
            if (rkBase.GetSubKeyNames() == null)
            {
                return;
            }
            foreach (var install in rkBase.GetSubKeyNames())
            {
                // Only subkeys whose names parse as numbers are considered; the value is rounded
                // to an integer and must be at least 19, so "21.0" gives 21 and is kept, while
                // "18.0" gives 18 and is skipped.
                float ver = 0;
                if (float.TryParse(install, out ver))
                {
                    if (Convert.ToInt32(ver) >= 19)
                    {
                        // Path.Combine joins the key path with a backslash, giving a subkey path
                        // such as SOFTWARE\Autodesk\3dsMax\21.0.
                        var keyPath = Path.Combine(@"SOFTWARE\Autodesk\3dsMax", install);
                        RegistryKey rkInstall = Registry.LocalMachine.OpenSubKey(keyPath);
                        if (rkInstall != null)
                        {
                            var v = rkInstall.GetValue("Location");
                            if (v != null)
                            {
                                var str = v.ToString();

                                // Registry paths and probed paths can differ by a trailing slash
                                // or letter case, so both are ignored when paths are compared.
                                if(VerifyInstallPath(str) && !mMaxInstallPaths.Exists(p => string.Equals(p.TrimEnd('\\'), str.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)))
                                {
                                    mMaxInstallPaths.Add(str);
                                }
                            }
                            // Each opened subkey is closed once its value has been read.
                            rkInstall.Close();
                        }
                    }
                }
            }
            rkBase.Close();
        }

        /// <summary>
        /// Probes the install folder pattern on drives C, D and E for years 2017 through 2030, 42
        /// candidate folders in all. For example, root C plus year 2021 gives C:\Program
        /// Files\Autodesk\3ds Max 2021\. A candidate is added only when it passes VerifyInstallPath
        /// and no listed path matches it.
        /// </summary>
        public void FindMaxWithPossiblePaths()
        {
            string[] possibleRoot = { @"C:\Program Files\Autodesk\", @"D:\Program Files\Autodesk\", @"E:\Program Files\Autodesk\" };

            foreach(var root in possibleRoot)
            {
                for(int year = 2017; year <= 2030; year++)
                {
                    // The trailing backslash is kept so probed paths keep one form.
                    var path = Path.Combine(root, "3ds Max " + year + @"\");
                    if (Directory.Exists(path))
                    {
                        if (VerifyInstallPath(path) && !mMaxInstallPaths.Exists(p => string.Equals(p.TrimEnd('\\'), path.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)))
                        {
                            mMaxInstallPaths.Add(path);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds every immediate subfolder of %USERPROFILE%\AppData\Local\Autodesk\3dsMax as a
        /// profile path, one per installed version and flavour. Nothing is checked inside them and
        /// duplicates are not filtered.
        /// </summary>
        public void FindUserProfilePaths()
        {
            var baseDir = Path.Combine(Environment.GetEnvironmentVariable("USERPROFILE"), @"AppData\Local\Autodesk\3dsMax");
            if (Directory.Exists(baseDir))
            {
                foreach (var path in Directory.EnumerateDirectories(baseDir))
                {
                    mMaxUserProfilePaths.Add(path);
                }
            }
        }

        /// <summary>
        /// Deletes all queued files first, then all queued folders together with their contents.
        /// The first IO or access failure stops the remaining deletions. It shows a localized hint,
        /// to close 3ds Max or to run as administrator, and asks the application to shut down.
        /// </summary>
        public void TryCleanUp()
        {
            try
            {
                foreach (var a in mFilesToRemove)
                {
                    File.Delete(a);
                }
                foreach (var a in mDirsToRemove)
                {
                    Directory.Delete(a, true);
                }
            }
            catch (IOException ex)
            {
                MessageBox.Show(Localization.GetString("IDS_CLOSE_MAX") + "\n" + ex.Message);
                Application.Current.Shutdown();
            }
            catch (UnauthorizedAccessException ex)
            {
                MessageBox.Show(Localization.GetString("IDS_REQUIRE_ADMIN") + "\n" + ex.Message);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Removes the converter's entry from each language folder's action overlay and its
        /// user-saved workspace menu, writing a .bak copy of each file first. Language folders are
        /// the subfolders of every profile path.
        /// </summary>
        public void TryRemoveMenu()
        {
            foreach (var rootPath in mMaxUserProfilePaths)
            {
                foreach (var cfgPath in Directory.EnumerateDirectories(rootPath))
                {
                    // The last three characters of the folder name pick the UI culture: a folder
                    // ending in ENU maps to en-US and one ending in CHS to zh-CN. Any unknown
                    // suffix falls back to en-US. The length check keeps Substring from throwing
                    // on short names.
                    if (cfgPath.Length > 3)
                    {
                        var suffix = cfgPath.Substring(cfgPath.Length - 3, 3);
                        string overlayPath = null;
                        string menuPath = null;
                        switch (suffix)
                        {
                            case "CHS":
                                overlayPath = Path.Combine(cfgPath, @"zh-CN\UI\MaxActionItemsOverlay.xml");
                                menuPath = Path.Combine(cfgPath, @"zh-CN\UI\Workspaces\usersave\Workspace1__usersave__.mnux");
                                break;
                            case "ENU":
                                overlayPath = Path.Combine(cfgPath, @"en-US\UI\MaxActionItemsOverlay.xml");
                                menuPath = Path.Combine(cfgPath, @"en-US\UI\Workspaces\usersave\Workspace1__usersave__.mnux");
                                break;
                            case "PTB":
                                overlayPath = Path.Combine(cfgPath, @"pt-BR\UI\MaxActionItemsOverlay.xml");
                                menuPath = Path.Combine(cfgPath, @"pt-BR\UI\Workspaces\usersave\Workspace1__usersave__.mnux");
                                break;
                            case "FRA":
                                overlayPath = Path.Combine(cfgPath, @"fr-FR\UI\MaxActionItemsOverlay.xml");
                                menuPath = Path.Combine(cfgPath, @"fr-FR\UI\Workspaces\usersave\Workspace1__usersave__.mnux");
                                break;
                            case "DEU":
                                overlayPath = Path.Combine(cfgPath, @"de-DE\UI\MaxActionItemsOverlay.xml");
                                menuPath = Path.Combine(cfgPath, @"de-DE\UI\Workspaces\usersave\Workspace1__usersave__.mnux");
                                break;
                            case "JPN":
                                overlayPath = Path.Combine(cfgPath, @"ja-JP\UI\MaxActionItemsOverlay.xml");
                                menuPath = Path.Combine(cfgPath, @"ja-JP\UI\Workspaces\usersave\Workspace1__usersave__.mnux");
                                break;
                            case "KOR":
                                overlayPath = Path.Combine(cfgPath, @"ko-KR\UI\MaxActionItemsOverlay.xml");
                                menuPath = Path.Combine(cfgPath, @"ko-KR\UI\Workspaces\usersave\Workspace1__usersave__.mnux");
                                break;
                            default:
                                overlayPath = Path.Combine(cfgPath, @"en-US\UI\MaxActionItemsOverlay.xml");
                                menuPath = Path.Combine(cfgPath, @"en-US\UI\Workspaces\usersave\Workspace1__usersave__.mnux");
                                break;
                        }

                        if (overlayPath != null)
                        {
                            if (File.Exists(overlayPath))
                            {
                                // remove entries in MaxActionItemsOverlay.xml
                                try
                                {
                                    // Path.Combine returns its second argument when that argument
                                    // is rooted, so the backup is written as overlayPath + ".bak"
                                    // beside the original.
                                    File.Copy(overlayPath, Path.Combine(overlayPath, overlayPath + ".bak"), true);
                                    // Any failure in this block, such as a malformed file or a
                                    // missing Actions root, is caught and dropped, so the menu
                                    // step and later folders still run.
                                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                                    doc.Load(overlayPath);
                                    var root = doc["Actions"];
                                    System.Xml.XmlNode parent = null;
                                    System.Xml.XmlNode oldChild = null;
                                    // Searches the second level under Actions, matching the
                                    // converter's name in Chinese or either English spelling. Only
                                    // the first match is removed: the inner loop breaks on a hit,
                                    // and the outer loop stops on its next pass once parent is
                                    // set.
                                    foreach (System.Xml.XmlNode child in root)
                                    {
                                        if (parent != null)
                                        {
                                            break;
                                        }

                                        foreach (System.Xml.XmlNode child2 in child)
                                        {
                                            // Nodes without a Name attribute are skipped.
                                            var name = child2.Attributes?["Name"]?.Value;
                                            if (name == "MELVONIA 转换器" || name == "MELVONIA Convertor" || name == "MELVONIA Converter")
                                            {
                                                parent = child;
                                                oldChild = child2;
                                                break;
                                            }
                                        }
                                    }
                                    if (parent != null)
                                    {
                                        parent.RemoveChild(oldChild);
                                    }
                                    // The file is saved even when nothing matched.
                                    doc.Save(overlayPath);
                                }
                                catch (Exception e)
                                {
                                    e.Message.ToString();
                                }

                                // remove entries in Workspace1__usersave__.mnux
                                try
                                {
                                    // The menu file is edited only when the overlay file exists;
                                    // if menuPath is missing, File.Copy throws and this step is
                                    // skipped.
                                    File.Copy(menuPath, Path.Combine(menuPath, menuPath + ".bak"), true);
                                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                                    doc.Load(menuPath);
                                    // Only direct children of ADSK_MNU/MenuManager are checked, by
                                    // their title attribute, and only the first match is removed.
                                    var root = doc["ADSK_MNU"]["MenuManager"];
                                    System.Xml.XmlNode oldChild = null;
                                    foreach (System.Xml.XmlNode child in root)
                                    {
                                        var title = child.Attributes?["title"]?.Value;
                                        if (title == "MELVONIA 转换器" || title == "MELVONIA Convertor" || title == "MELVONIA Converter")
                                        {
                                            oldChild = child;
                                            break;
                                        }
                                    }
                                    if (oldChild != null)
                                    {
                                        root.RemoveChild(oldChild);
                                    }

                                    doc.Save(menuPath);
                                }
                                catch (Exception e)
                                {
                                    e.Message.ToString();
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Expands fixed lists of plugin files and folders, relative to one install root, into
        /// absolute paths. Only paths that currently exist are queued. For example, root C:\Program
        /// Files\Autodesk\3ds Max 2021\ plus Plugins\D5Plugin.dll gives the full DLL path.
        /// </summary>
        public void EnumMaxPathItems(string maxPath)
        {
            // exact matches of file path
            List<string> filesToRemove = new List<string>()
            {
                @"Plugins\skpexp.dle",
                @"Plugins\skpsave.dll",
                @"python\Lib\site-packages\exportSKP.py",
                @"python\Lib\site-packages\exportD5A.py",
                @"Plugins\d5_skpexp.dle",
                @"Plugins\d5_skpsave.dll",
                @"Plugins\D5Plugin.dll",
                @"python\Lib\site-packages\toolbarCreate_chi.py",
                @"python\Lib\site-packages\toolbarCreate_eng.py"
            };

            // Each of these script names is placed under python\Lib\site-packages before being
            // checked.
            List<string> pyFiles = new List<string>()
            {
                "d5c_exportD5A.py",
                "d5c_exportSKP.py",
                "d5c_quickPOptimize.py",
                "d5c_sendLights.py",
                "d5c_sendScenes.py",
                "d5c_startD5.py",
                "d5c_stopD5.py",
                "d5c_sync.py",
                "d5c_viewOff.py",
                "d5c_viewOn.py",
            };

            foreach (var f in pyFiles)
            {
                filesToRemove.Add(@"python\Lib\site-packages\" + f);
            }

            List<string> dirsToRemove = new List<string>()
            {
                @"d5c\",
                @"UI_ln\Icons\d5assets\",
                @"python\Lib\site-packages\d5c\",
                @"python\Lib\site-packages\pytransform\",
                @"python\Lib\site-packages\pyd5c\",
            };

            // These items are queued only when the shared-content option is on.
            if (mRemoveShared)
            {
                filesToRemove.Add(@"Plugins\SketchUpAPI.dll");
                filesToRemove.Add(@"Plugins\SketchUpCommonPreferences.dll");
                filesToRemove.Add(@"Plugins\cudart32_90.dll");
                filesToRemove.Add(@"Plugins\cudart64_90.dll");

                dirsToRemove.Add(@"python\Lib\site-packages\numpy\");
                dirsToRemove.Add(@"python\Lib\site-packages\cv2\");
                dirsToRemove.Add(@"python\Lib\site-packages\PIL\");
            }

            foreach (var p in filesToRemove)
            {
                var absPath = Path.Combine(maxPath, p);
                if (File.Exists(absPath))
                {
                    mFilesToRemove.Add(absPath);
                }
            }
            foreach (var p in dirsToRemove)
            {
                var absPath = Path.Combine(maxPath, p);
                if (Directory.Exists(absPath))
                {
                    mDirsToRemove.Add(absPath);
                }
            }
        }

        /// <summary>
        /// Checks each language folder of one profile path for a fixed set of 39 relative files.
        /// These are scripts, plugin config files and user macros under every macro-name variant.
        /// Existing files are queued in mFilesToRemove; no folders are queued here.
        /// </summary>
        public void EnumUserProfileItems(string path)
        {
            // exact matches of file path
            List<string> lowerItems = new List<string>()
            {
                "scripts\\menuCreate.ms",
                "en-US\\plugcfg\\D5Material.xml",
                "en-US\\plugcfg\\Material.xml",
                "en-US\\plugcfg\\MaxToD5a.cfg",
                "en-US\\plugcfg\\MaxToSkp.cfg",
                "zh-CN\\plugcfg\\D5Material.xml",
                "zh-CN\\plugcfg\\Material.xml",
                "zh-CN\\plugcfg\\MaxToD5a.cfg",
                "zh-CN\\plugcfg\\MaxToSkp.cfg",
                "usermacros\\MELVONIA Convertor-exportskp.mcr",
                "usermacros\\MELVONIA Convertor-exportd5a.mcr",
                "usermacros\\MELVONIA Converter-exportskp.mcr",
                "usermacros\\MELVONIA Converter-exportd5a.mcr",
                "usermacros\\MELVONIA 转换器-exportskp.mcr",
                "usermacros\\MELVONIA 转换器-exportd5a.mcr",
                "scripts\\startup\\menuCreate.ms",
                "scripts\\startup\\toolbarCreate.ms",
            };

            List<string> titleItems = new List<string>()
            {
                "d5c_exportD5A.mcr",
                "d5c_exportSKP.mcr",
                "d5c_home.mcr",
                "d5c_quickPOptimize.mcr",
                "d5c_sendLights.mcr",
                "d5c_sendScenes.mcr",
                "d5c_startD5.mcr",
                "d5c_stopD5.mcr",
                "d5c_sync.mcr",
                "d5c_ViewOff.mcr",
                "d5c_viewOn.mcr",
            };

            // Each title item is added under two name prefixes, giving 22 macro paths added to the
            // 17 fixed entries.
            foreach (var f in titleItems)
            {
                lowerItems.Add("usermacros\\MELVONIA Converter-" + f);
                lowerItems.Add("usermacros\\MELVONIA 转换器-" + f);
            }

            // enumerate language folders
            var dirs = Directory.EnumerateDirectories(path);
            foreach (var p in dirs)
            {
                // EnumerateDirectories already returns full paths, and Path.Combine returns a
                // rooted second argument unchanged, so subRootPath equals p.
                var subRootPath = Path.Combine(path, p);
                foreach (var q in lowerItems)
                {
                    var checkPath = Path.Combine(subRootPath, q);
                    if (File.Exists(checkPath))
                    {
                        mFilesToRemove.Add(checkPath);
                    }
                }
            }
        }

        /// <summary>
        /// Install roots are expanded first, then profile folders. Each call appends to the
        /// existing lists rather than replacing them.
        /// </summary>
        public void PopulateLists()
        {
            foreach (var path in mMaxInstallPaths)
            {
                EnumMaxPathItems(path);
            }

            foreach (var path in mMaxUserProfilePaths)
            {
                EnumUserProfileItems(path);
            }
        }

        /// <summary>
        /// Registry lookup runs before path probing. When both find the same install, the
        /// registry's spelling of the path is the one kept.
        /// </summary>
        public void FindAll()
        {
            FindMaxByRegistry();
            FindMaxWithPossiblePaths();
            FindUserProfilePaths();
        }
    }
}
