/*
 * Defines the viewer's mode, container kinds and text filter operators.
 */
namespace Evnono.Web
{
    public enum BIViewerMode
    {
        Normal = 0,
        ReadOnly = 1
    }

    /// <summary>
    /// ContainerStyle picks overflow from this: Data scrolls both ways, XAxis sets none, others
    /// scroll vertically only.
    /// </summary>
    public enum ContainerType
    {
        XAxis = 0,
        YAxis = 1,
        Measure = 2,
        Dimension = 3,
        Data = 4,
        Kpi = 5
    }

    public enum MDXFilterOperator
    {
        Contains = 0,
        BeginsWith = 1,
        Equal = 2,
        NotEqual = 3
    }
}
