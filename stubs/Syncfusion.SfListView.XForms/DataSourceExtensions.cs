// Stand-in for Syncfusion's Syncfusion.DataSource.Extensions namespace: the app only imports it
// (Calator/ScaneazaBilet.xaml.cs has `using Syncfusion.DataSource.Extensions;`) and uses none of its members,
// so this empty type just makes the namespace exist.
namespace Syncfusion.DataSource.Extensions
{
    public static class DataSourceExtensionsNamespace
    {
    }
}
