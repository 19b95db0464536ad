/* BIBreadcrumb: the drill-down steps above the data; a click on a step shows the data as it was there. */
function BIBreadcrumb(viewer) {
	this.viewer = viewer;
	this.element = IJL.$(viewer.id + "_BreadcrumbDiv");
	this.steps = [];
}

BIBreadcrumb.prototype.reset = function (settings) {
	this.steps = [{ caption: "Top", settings: settings }];
	this.render();
};

BIBreadcrumb.prototype.add = function (caption, settings, member) {
	this.steps.push({ caption: caption, settings: settings, member: member });
	this.render();
};

/* A drilled member was collapsed: its step goes. */
BIBreadcrumb.prototype.remove = function (member) {
	for (var i = this.steps.length - 1; i > 0; i--)
		if (this.steps[i].member === member) this.steps.splice(i, 1);
	this.render();
};

BIBreadcrumb.prototype.render = function () {
	var self = this;
	this.element.innerHTML = "";
	for (var i = 0; i < this.steps.length; i++) {
		if (i > 0) IJL.create("span", { textContent: " \u203a " }, this.element);
		var link = IJL.create("a", { href: "#", className: "BIBreadcrumbStep", textContent: this.steps[i].caption }, this.element);
		link.onclick = (function (index) {
			return function () { self.go(index); return false; };
		})(i);
	}
};

BIBreadcrumb.prototype.go = function (index) {
	var step = this.steps[index];
	this.steps.length = index + 1;
	this.viewer.applySettings(step.settings);
	this.viewer.run(true);
	this.render();
};
