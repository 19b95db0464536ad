/* BIFilterOptionsWindow: a filter's operator and expression; Apply adds it to the viewer's filters. */
function BIFilterOptionsWindow(viewer) {
	var self = this;
	this.viewer = viewer;
	this.window = new IJL.UI.Window("Filter options", 340);
	var form = IJL.create("div");
	this.label = IJL.create("div", {}, form);
	this.operator = IJL.create("select", {}, form);
	var operators = ["Contains", "Begins With", "Equal", "Not Equal"];
	for (var i = 0; i < operators.length; i++) IJL.create("option", { value: operators[i], textContent: operators[i] }, this.operator);
	this.expression = IJL.create("input", { type: "text", size: 30 }, form);
	this.window.setContent(form);
	this.window.addButton("Apply", function () {
		viewer.filters.push({ hierarchy: self.hierarchy, operator: self.operator.value, expression: self.expression.value });
		self.window.hide();
		viewer.filterWindow.renderFilters();
		viewer.settingsChanged();
	});
}

BIFilterOptionsWindow.prototype.show = function (hierarchy, operator, expression) {
	this.hierarchy = hierarchy;
	this.label.textContent = hierarchy;
	this.operator.value = operator;
	this.expression.value = expression;
	this.window.show();
};
