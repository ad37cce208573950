/*
 * Welcome page that localizes its own controls on load and moves to a new selection page when Next
 * is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace D5CCeanUpTool
{
    /// <summary>
    /// InitPage.xaml 的交互逻辑
    /// </summary>
    public partial class InitPage : Page
    {
        public InitPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Localization.UpdatePage(this);
        }

        private void CNext_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new SelectionPage());
        }
    }
}
