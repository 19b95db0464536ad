/* OLAPChartWindow: picks a chart type and whether the rows or the columns are charted, then shows the chart
   the server draws from the query's cells. */
function OLAPChartWindow(viewer) {
	var self = this;
	this.viewer = viewer;
	this.window = new IJL.UI.Window("Chart", 540);
	var form = IJL.create("div");
	this.type = IJL.create("select", { innerHTML: "<option value=\"pie\">Pie</option><option value=\"bar\">Bar</option><option value=\"line\">Line</option>" }, form);
	this.by = IJL.create("select", { innerHTML: "<option value=\"Columns\">By rows</option><option value=\"Rows\">By columns</option>" }, form);
	var show = IJL.create("input", { type: "button", value: "Show", className: "IJLButton" }, form);
	show.onclick = function () { self.draw(); };
	this.chart = IJL.create("div", { className: "OLAPChart" }, form);
	this.window.setContent(form);
}

OLAPChartWindow.prototype.show = function () {
	this.window.show();
	this.draw();
};

OLAPChartWindow.prototype.draw = function () {
	var chart = this.chart;
	this.viewer.callback(["Chart", IJL.encodePart(this.viewer.settingsXml()), this.type.value, 500, 400, this.by.value, "Pie", 0, 0],
		function (html) { chart.innerHTML = html; });
};
