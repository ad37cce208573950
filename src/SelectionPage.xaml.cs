/*
 * Selection page that refuses to continue while a 3dsmax process is running. Otherwise it runs the
 * engine's discovery and shows each found install and profile path as a pre-checked box. On Next
 * it removes unchecked paths from the engine before moving to the report page. Its shared-content
 * check box sets the flag that the report page's PopulateLists reads.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;

namespace D5CCeanUpTool
{
    /// <summary>
    /// SelectionPage.xaml 的交互逻辑
    /// </summary>
    public partial class SelectionPage : Page
    {
        public SelectionPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Localization.UpdatePage(this);

            // Any process named 3dsmax triggers a localized message and a shutdown request.
            // Discovery is skipped by returning.
            Process[] processlist = Process.GetProcesses();
            foreach (Process theprocess in processlist)
            {
                if(theprocess.ProcessName == "3dsmax")
                {
                    MessageBox.Show(Localization.GetString("IDS_CLODE_MAX"));
                    Application.Current.Shutdown();
                    return;
                }
            }
            PopulateItems();
        }

        void PopulateItems()
        {
            var engine = CleanUpEngine.Instance;
            // Discovery runs on each load of this page and appends to the engine's lists.
            engine.FindAll();
            foreach (var p in engine.mMaxInstallPaths)
            {
                CMaxList.Items.Add(new CheckBox() { Content = p, IsChecked = true });
            }
            foreach (var p in engine.mMaxUserProfilePaths)
            {
                CProfileList.Items.Add(new CheckBox() { Content = p, IsChecked = true });
            }
        }

        private void CNext_Click(object sender, RoutedEventArgs e)
        {
            var engine = CleanUpEngine.Instance;
            foreach (CheckBox cb in CMaxList.Items)
            {
                // Only boxes that are explicitly unchecked drop their path; a null state counts as
                // checked.
                if (!(cb.IsChecked ?? true))
                {
                    // List.Remove deletes the first entry equal to the box's text.
                    engine.mMaxInstallPaths.Remove((string)cb.Content);
                }
            }
            foreach (CheckBox cb in CProfileList.Items)
            {
                if (!(cb.IsChecked ?? true))
                {
                    engine.mMaxUserProfilePaths.Remove((string)cb.Content);
                }
            }
            NavigationService.Navigate(new ReportPage());
        }

        private void CRemoveShared_Click(object sender, RoutedEventArgs e)
        {
            var engine = CleanUpEngine.Instance;
            // Stored before leaving this page so that EnumMaxPathItems sees it when the report
            // page loads.
            engine.mRemoveShared = CRemoveShared.IsChecked == true;
        }
    }
}
