/*
 * Shell subclass whose constructor only loads its XAML-declared layout.
 */
using CalraNex.PageModels;
using CalraNex.Views;
using Microsoft.Extensions.DependencyInjection;

namespace CalraNex
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            // Builds the elements declared in the companion XAML markup.
            InitializeComponent();

        }
    }
}
