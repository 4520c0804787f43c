/*
 * Code-behind for the feedback window; its only work is building the controls declared in the
 * markup, which the view model later reaches by name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace GARLELIO.RequirementsInstaller
{
    /// <summary>
    /// Interaction logic for FeedbackView.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "WPF window specifics")]
    public partial class FeedbackView : Window
    {
        public FeedbackView()
        {
            InitializeComponent();
        }
    }
}
