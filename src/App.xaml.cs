using System.Windows;

namespace Aquarel_plus
{
    public partial class App : Application
    {
    }
}
