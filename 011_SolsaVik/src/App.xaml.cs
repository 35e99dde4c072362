using System.Windows;

namespace SolsaVik
{
    public partial class App : Application
    {
    }
}
