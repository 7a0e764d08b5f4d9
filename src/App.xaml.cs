using System.Windows;

namespace ConfigSync;

public partial class App : Application
{
}
