/* OLAPOptionsWindow: whether rows and columns whose cells are all empty are shown. Opened by a double click on
   the rows or columns panel. */
function OLAPOptionsWindow(viewer) {
	var self = this;
	this.viewer = viewer;
	this.window = new IJL.UI.Window("Options", 260);
	var form = IJL.create("div");
	this.rows = this.checkbox(form, "Show empty rows");
	this.columns = this.checkbox(form, "Show empty columns");
	this.window.setContent(form);
	this.window.addButton("OK", function () {
		viewer.showEmptyRows = self.rows.checked;
		viewer.showEmptyColumns = self.columns.checked;
		self.window.hide();
		viewer.settingsChanged();
	});
}

OLAPOptionsWindow.prototype.checkbox = function (parent, text) {
	var label = IJL.create("label", { style: "display:block" }, parent);
	var box = IJL.create("input", { type: "checkbox" }, label);
	label.appendChild(document.createTextNode(" " + text));
	return box;
};

OLAPOptionsWindow.prototype.show = function () {
	this.rows.checked = this.viewer.showEmptyRows;
	this.columns.checked = this.viewer.showEmptyColumns;
	this.window.show();
};
