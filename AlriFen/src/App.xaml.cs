using System.Windows;

namespace AlriFen {
    public partial class App : Application {
    }
}
