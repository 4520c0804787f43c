/*
 * Code-behind for the instance-name window; it only loads the XAML-defined content, while
 * InputViewModel creates it and supplies its behavior.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Commands;
using Core.Contract.DependencyInjection;

namespace GARLELIO.RequirementsInstaller
{
    /// <summary>
    /// Interaction logic for InputView.xaml
    /// </summary>
    public partial class InputView : Window
    {
        public InputView()
        {
            InitializeComponent();
        }
    }
}
