/*
 * Sets the window title with the assembly version, creates the shared cleanup engine and shows the
 * selection page in the frame.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace D5CCeanUpTool
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();       
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = "D5Conveter Clean Up Tool Beta " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // The engine must exist before any page loads, because every page reads
            // CleanUpEngine.Instance.
            CleanUpEngine.Instance = new CleanUpEngine();
            CFrame.Navigate(new SelectionPage());
        }
    }
}
