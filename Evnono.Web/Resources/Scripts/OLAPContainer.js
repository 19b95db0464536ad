/* OLAPContainer: one of the viewer's panels (Dimension, Measure, XAxis, YAxis) and the items it holds. */
function OLAPContainer(viewer, name) {
	this.viewer = viewer;
	this.name = name;
	this.element = IJL.$(viewer.id + "_Container_" + name);
	this.items = [];
}

OLAPContainer.prototype.add = function (item) {
	if (item.container) item.container.remove(item);
	item.container = this;
	this.items.push(item);
	item.element.style.display = this.name === "XAxis" || this.name === "Dimension" ? "inline-block" : "block";
	this.element.appendChild(item.element);
};

OLAPContainer.prototype.remove = function (item) {
	var index = this.items.indexOf(item);
	if (index >= 0) this.items.splice(index, 1);
	if (item.element.parentNode === this.element) this.element.removeChild(item.element);
	item.container = null;
};

OLAPContainer.prototype.clear = function () {
	while (this.items.length) this.remove(this.items[0]);
};

OLAPContainer.prototype.find = function (uniqueName) {
	for (var i = 0; i < this.items.length; i++)
		if (this.items[i].uniqueName === uniqueName) return this.items[i];
	return null;
};
