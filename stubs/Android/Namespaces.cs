// Stands in for namespaces that MainActivity imports but takes nothing from (Java.Util.Concurrent, Microcharts.Droid).

namespace Java.Util.Concurrent
{
    /// <summary>
    /// Only gives the namespace a type, so that the import resolves.
    /// </summary>
    public static class NamespaceHolder
    {
    }
}

namespace Microcharts.Droid
{
    /// <summary>
    /// Only gives the namespace a type, so that the import resolves.
    /// </summary>
    public static class NamespaceHolder
    {
    }
}
