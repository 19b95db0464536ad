/* BIDrillthroughWindow: the fact rows under one cell, with their Excel export. */
function BIDrillthroughWindow(viewer) {
	this.viewer = viewer;
	this.window = new IJL.UI.Window("Drillthrough", 640);
}

BIDrillthroughWindow.prototype.show = function (html, settings) {
	var viewer = this.viewer;
	this.window.setContent(IJL.UI.Table.fromHtml(html));
	this.window.addButton("Export to Excel", function () { viewer.exportFile("ExportExcelDrillthrough", settings); });
	this.window.show();
};
