/*
 * Supplies the UI strings in Chinese when the current culture is exactly zh-CN and in English
 * otherwise. The strings sit in a static table that is built lazily on the first GetString call.
 * UpdatePage walks a page's top-level grid and replaces any string content that starts with IDS_
 * by its looked-up value. Pages therefore keep IDS_ keys as placeholder text in their markup and
 * call UpdatePage when they load. A key with no entry is shown as the literal text
 * STRING_NOT_FOUND.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;

namespace D5CCeanUpTool
{
    class Localization
    {
        /// <summary>
        /// Null until the first GetString call; both language initializers add the same 12 keys.
        /// </summary>
        static Dictionary<string, string> mStringTable;

        static void InitCHS()
        {
            mStringTable.Add("IDS_CLODE_MAX", "检测到3ds Max进程，请关闭该程序或重新启动计算机。");
            mStringTable.Add("IDS_REQUIRE_ADMIN", "删除文件失败，请以管理员身份执行本程序。");
            mStringTable.Add("IDS_CLOSE_MAX", "文件被占用，请关闭3ds Max或重新启动计算机。");
            mStringTable.Add("IDS_INTRODUCTION", "描述性语句");
            mStringTable.Add("IDS_NEXT", "下一步");
            mStringTable.Add("IDS_FOUND_MAX", "已找到的3ds Max安装：");
            mStringTable.Add("IDS_FOUND_PROFILE", "已找到的用户配置：");
            mStringTable.Add("IDS_ITEMS_TO_REMOVE", "将要移除的项目：");
            mStringTable.Add("IDS_FIN", "已完成");
            mStringTable.Add("IDS_EXIT", "退出");
            mStringTable.Add("IDS_REMOVE_MENU", "清理3ds Max主菜单项（实验性）");
            mStringTable.Add("IDS_REMOVE_SHARED", "清理共享内容（不推荐）");
        }

        static void InitENU()
        {
            mStringTable.Add("IDS_CLODE_MAX", "3ds Max process detected, please close that application or restart your computer.");
            mStringTable.Add("IDS_REQUIRE_ADMIN", "Failed to remove files, please run this application as adminstrator.");
            mStringTable.Add("IDS_CLOSE_MAX", "File already in use, please close 3ds Max or restart your computer.");
            mStringTable.Add("IDS_INTRODUCTION", "描述性语句");
            mStringTable.Add("IDS_NEXT", "Next");
            mStringTable.Add("IDS_FOUND_MAX", "Found 3ds Max installations：");
            mStringTable.Add("IDS_FOUND_PROFILE", "Found user profiles：");
            mStringTable.Add("IDS_ITEMS_TO_REMOVE", "Item to remove：");
            mStringTable.Add("IDS_FIN", "Clean up finished.");
            mStringTable.Add("IDS_EXIT", "Exit");
            mStringTable.Add("IDS_REMOVE_MENU", "Remove 3ds Max Menu Item (Experimental)");
            mStringTable.Add("IDS_REMOVE_SHARED", "Remove shared contents (NOT Recommended)");
        }

        static void InitStringTable()
        {
            mStringTable = new Dictionary<string, string>();
            // The comparison is an exact culture name match, so zh-TW or zh-Hans get the English
            // table.
            if (CultureInfo.CurrentCulture.Name == "zh-CN")
            {
                InitCHS();
            }
            else
            {
                InitENU();
            }
        }

        /// <summary>
        /// Only direct children of the page's root Grid are visited, so controls inside nested
        /// panels keep their original text. The page content must be a Grid for the cast to
        /// succeed. Types are compared exactly, so subclasses of the listed controls are skipped.
        /// </summary>
        public static void UpdatePage(Page page)
        {
            // Returns the translated text for a string starting with IDS_ and null for anything
            // else. The callers use that null to leave non-key content untouched.
            Func<object, string> check = (object obj) =>
            {
                if (obj.GetType() == typeof(string))
                {
                    var str = (string)obj;
                    if (str.StartsWith("IDS_"))
                    {
                        return GetString(str);
                    }
                }
                return null;
            };

            Grid grid = (Grid)page.Content;
            foreach (var child in grid.Children)
            {
                if (child.GetType() == typeof(Label))
                {
                    var label = (Label)child;
                    var str = check(label.Content);
                    if (str != null)
                    {
                        label.Content = str;
                    }
                }
                else if (child.GetType() == typeof(Button))
                {
                    var button = (Button)child;
                    var str = check(button.Content);
                    if (str != null)
                    {
                        button.Content = str;
                    }
                }
                else if (child.GetType() == typeof(TextBox))
                {
                    // Text boxes and text blocks are handled through Text, while labels, buttons
                    // and check boxes go through Content.
                    var textBox = (TextBox)child;
                    var str = check(textBox.Text);
                    if (str != null)
                    {
                        textBox.Text = str;
                    }
                }
                else if (child.GetType() == typeof(TextBlock))
                {
                    var textBlock = (TextBlock)child;
                    var str = check(textBlock.Text);
                    if (str != null)
                    {
                        textBlock.Text = str;
                    }
                }
                else if (child.GetType() == typeof(CheckBox))
                {
                    var checkBox = (CheckBox)child;
                    var str = check(checkBox.Content);
                    if (str != null)
                    {
                        checkBox.Content = str;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the table on the first call; later calls reuse it.
        /// </summary>
        public static string GetString(string key)
        {
            if (mStringTable == null)
            {
                InitStringTable();
            }

            if (mStringTable.ContainsKey(key))
            {
                return mStringTable[key];
            }

            return "STRING_NOT_FOUND";
        }
    }
}
