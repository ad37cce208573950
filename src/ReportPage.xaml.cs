/*
 * Review page that asks the engine to build the deletion lists and shows them. It also records the
 * menu-removal option that the finish page reads. Each load calls PopulateLists again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace D5CCeanUpTool
{
    /// <summary>
    /// ReportPage.xaml 的交互逻辑
    /// </summary>
    public partial class ReportPage : Page
    {
        public ReportPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Localization.UpdatePage(this);
            var engine = CleanUpEngine.Instance;
            // Folders are listed before files, matching the order in which they are deleted.
            engine.PopulateLists();
            foreach (var p in engine.mDirsToRemove)
            {
                CItemToRemove.Items.Add(p);
            }
            foreach (var p in engine.mFilesToRemove)
            {
                CItemToRemove.Items.Add(p);
            }
        }

        private void CNext_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new FinPage());
        }

        private void CRemoveMenu_Click(object sender, RoutedEventArgs e)
        {
            // A null or false check state both count as off.
            CleanUpEngine.Instance.mRemoveMenu = CRemoveMenu.IsChecked == true;
        }
    }
}
