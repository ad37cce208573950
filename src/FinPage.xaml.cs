/*
 * Finish page that performs the cleanup as soon as it loads, so reaching it deletes the queued
 * items without any further confirmation.
 */
using System.Windows;
using System.Windows.Controls;

namespace D5CCeanUpTool
{
    /// <summary>
    /// FinPage.xaml 的交互逻辑
    /// </summary>
    public partial class FinPage : Page
    {
        public FinPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Localization.UpdatePage(this);
            var engine = CleanUpEngine.Instance;
            // Menu edits run before the file deletion, and only when the report page option was
            // checked.
            if (engine.mRemoveMenu)
            {
                engine.TryRemoveMenu();
            }
            // On failure TryCleanUp shows a message and shuts down; otherwise the page stays
            // showing its finish text.
            engine.TryCleanUp();
        }

        private void CExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
