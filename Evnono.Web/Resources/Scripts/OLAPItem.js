/* OLAPItem: a hierarchy or a measure shown in a container, made from the viewer's item template.
   A click moves a hierarchy on (Dimension -> rows -> columns -> Dimension) and turns a measure on or off. */
function OLAPItem(viewer, kind, uniqueName, caption, description) {
	var self = this;
	this.viewer = viewer;
	this.kind = kind;
	this.uniqueName = uniqueName;
	this.caption = caption;
	this.members = [];
	this.selected = false;
	this.element = IJL.$(viewer.id + "_ItemTemplate").cloneNode(false);
	this.element.id = viewer.id + "_Item_" + uniqueName;
	this.element.style.visibility = "visible";
	this.element.className = "OLAPItem";
	this.element.title = description || caption;
	this.element.textContent = caption;
	this.element.onclick = function () { self.click(); };
}

OLAPItem.next = { Dimension: "YAxis", YAxis: "XAxis", XAxis: "Dimension" };

OLAPItem.prototype.click = function () {
	if (this.kind === "measure") this.select(!this.selected);
	else {
		this.members = [];
		this.viewer.containers[OLAPItem.next[this.container.name]].add(this);
	}
	this.viewer.settingsChanged();
};

OLAPItem.prototype.select = function (selected) {
	this.selected = selected;
	this.element.className = selected ? "OLAPItem OLAPItemSelected" : "OLAPItem";
};
