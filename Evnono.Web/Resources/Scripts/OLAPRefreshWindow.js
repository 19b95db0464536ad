/* OLAPRefreshWindow: the "Settings have changed" bar above the data; clicking it runs the query. */
function OLAPRefreshWindow(viewer) {
	this.element = IJL.$(viewer.id + "_RefreshDiv");
	this.element.onclick = function () { viewer.run(); };
}

OLAPRefreshWindow.prototype.show = function () {
	this.element.style.display = "block";
};

OLAPRefreshWindow.prototype.hide = function () {
	this.element.style.display = "none";
};
