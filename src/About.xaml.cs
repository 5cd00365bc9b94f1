/*
 * Shows the About window, labelled with the running assembly's product version.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace Insomniate
{
    public partial class About : Window
    {
        public About()
        {
            // Must run first, so the version label exists before its Content is set.
            InitializeComponent();
            //The version the update check compares
            version.Content = "Version " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
        }
    }
}
