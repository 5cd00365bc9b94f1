using System.Windows;

namespace Insomniate
{
    public partial class App : Application
    {
    }
}
