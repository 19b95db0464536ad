/*
 * Declares the handler signatures for the viewer's events, each taking the sender plus an
 * event-args type specific to that event.
 */
namespace Evnono.Web
{
    public delegate void BIViewerCellRenderEventHandler(object sender, BIViewerCellRenderEventArgs e);

    public delegate void BIViewerPreQueryEventHandler(object sender, BIViewerPreQueryEventArgs e);

    public delegate void BIViewerRenderEndEventHandler(object sender, BIViewerRenderEndEventArgs e);

    public delegate void BIViewerRenderTimeoutEventHandler(object sender, BIViewerRenderTimeoutEventArgs e);

    public delegate void BIViewerSelectedCubeChangedEventHandler(object sender, BIViewerSelectedCubeChangedEventArgs e);

    public delegate void BIViewerSettingsChangedEventHandler(object sender, BIViewerSettingsChangedEventArgs e);
}
