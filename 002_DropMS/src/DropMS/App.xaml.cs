using System.Runtime.CompilerServices;
using System.Windows;

namespace DropMS
{
    public partial class App : System.Windows.Application
    {
    }
}
