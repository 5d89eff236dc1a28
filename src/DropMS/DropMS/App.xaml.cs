using System.Runtime.CompilerServices;
using System.Windows;

namespace DropMS
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// MainWindow.ReadFile asks for the "euc-jp" encoding, which .NET has only once the
        /// code-page encodings are registered.
        /// </summary>
        public App()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }
    }
}
