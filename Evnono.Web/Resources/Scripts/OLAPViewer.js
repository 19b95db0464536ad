/* OLAPViewer: the viewer in the browser. It shows the selected cube's hierarchies and measures, keeps the
   query settings in the <id>_SettingsXml field as the <BIViewerSettings> document the server reads, and drives
   the server only through the control's callbacks. */
var OLAPViewer = {
	viewers: {},

	init: function (id, columnHeaderWidth, rowHeaderWidth, showEmptyColumns, showEmptyRows, enableDrillthrough, autorun) {
		var viewer = new OLAPViewer.Viewer(id, showEmptyColumns, showEmptyRows, enableDrillthrough);
		OLAPViewer.viewers[id] = viewer;
		viewer.start(autorun);
	},

	/* Called by the drill-down images that the server writes into the pivot table. */
	drillDown: function (img, member, dimension, hierarchy) {
		var data = img;
		while (data && !(data.id && OLAPViewer.viewers[data.id.replace(/_DataDiv$/, "")])) data = data.parentNode;
		if (data) OLAPViewer.viewers[data.id.replace(/_DataDiv$/, "")].drillDown(img, member, hierarchy);
	},

	isError: function (result) {
		return result.indexOf("<b>Message:</b>") === 0;
	}
};

OLAPViewer.Viewer = function (id, showEmptyColumns, showEmptyRows, enableDrillthrough) {
	this.id = id;
	this.showEmptyColumns = showEmptyColumns;
	this.showEmptyRows = showEmptyRows;
	this.enableDrillthrough = enableDrillthrough;
	this.filters = [];
	this.hierarchies = {};
	this.hasQuery = false;
};

OLAPViewer.Viewer.prototype.el = function (suffix) {
	return IJL.$(this.id + suffix);
};

/* Runs a callback; an error the server answers with goes to the debug window instead of onResult. The answer is
   handed on once the page's callback machinery has returned, so that onResult may start another callback. */
OLAPViewer.Viewer.prototype.callback = function (parts, onResult) {
	WebForm_DoCallback(this.id, parts.join("~"), function (result) {
		setTimeout(function () {
			if (OLAPViewer.isError(result)) IJL.UI.DebugWindow.show(result);
			else onResult(result);
		}, 0);
	}, null, function (message) { IJL.UI.DebugWindow.show(message); }, true);
};

OLAPViewer.Viewer.prototype.start = function (autorun) {
	var self = this;
	this.containers = {};
	var names = ["Dimension", "Measure", "XAxis", "YAxis"];
	for (var i = 0; i < names.length; i++) this.containers[names[i]] = new OLAPContainer(this, names[i]);
	this.refreshWindow = new OLAPRefreshWindow(this);
	this.breadcrumb = new BIBreadcrumb(this);
	this.filterWindow = new BIFilterWindow(this);
	this.chartWindow = new OLAPChartWindow(this);
	this.optionsWindow = new OLAPOptionsWindow(this);
	this.drillthroughWindow = new BIDrillthroughWindow(this);
	this.containers.XAxis.element.ondblclick = this.containers.YAxis.element.ondblclick = function () { self.optionsWindow.show(); };

	this.button("Refresh", function () { self.run(); });
	this.button("Kpi", function () { self.toggleKpis(); });
	this.button("Filter", function () { self.filterWindow.show(); });
	this.button("Chart", function () { self.chartWindow.show(); });
	this.button("ExportExcel", function () { self.exportFile("ExportExcel", self.settingsXml()); });
	this.button("ExportPDF", function () { self.exportFile("ExportPDF", self.settingsXml()); });
	IJL.$(this.id + "_BIButtonKpi_Selected").onclick = function () { self.toggleKpis(); };

	this.el("_DataDiv").oncontextmenu = function (e) { return self.openMenu(e); };
	document.addEventListener("click", function () { if (!OLAPViewer.menuHover) self.el("_DataContextMenu").style.display = "none"; });

	var cubes = this.el("_CubesList");
	cubes.onchange = function () {
		self.filters = [];
		self.loadCube(cubes.value, null, false);
	};
	var saved = decodeURIComponent(this.el("_SettingsXml").value || "");
	this.loadCube(cubes.value, saved ? IJL.parseXml(saved) : null, autorun);
};

/* The toolbar button <id>_BIButton<name>: its disabled image until there is a query, then its enabled one. */
OLAPViewer.Viewer.prototype.button = function (name, onclick) {
	var enabled = IJL.$(this.id + "_BIButton" + name + "_Enabled");
	enabled.onclick = onclick;
	enabled.style.cursor = "pointer";
};

OLAPViewer.Viewer.prototype.enableButtons = function () {
	var names = ["Refresh", "Kpi", "Filter", "Chart", "ExportExcel", "ExportPDF"];
	for (var i = 0; i < names.length; i++) this.enableButton(names[i]);
	if (this.kpisShown) this.showKpiButton(true);
};

/* Hides a button's disabled image and shows its enabled one, unless the page hides the button. */
OLAPViewer.Viewer.prototype.enableButton = function (name) {
	var disabled = IJL.$(this.id + "_BIButton" + name);
	if (disabled.style.display === "none") return;
	disabled.style.display = "none";
	IJL.$(this.id + "_BIButton" + name + "_Enabled").style.display = "";
};

OLAPViewer.Viewer.prototype.loadCube = function (cube, settings, autorun) {
	var self = this;
	this.cube = cube;
	this.callback(["CubeData", cube], function (result) {
		var parts = new Function("return [" + result + "];")();
		if (parts.length < 2) {
			self.el("_DataDiv").innerHTML = "<div class=\"ErrorMsg\">" + IJL.escapeHtml(result) + "</div>";
			return;
		}
		var measures = IJL.evalLiteral(parts[0]).measures, dimensions = IJL.evalLiteral(parts[1]).dimensions;
		for (var name in self.containers) self.containers[name].clear();
		self.hierarchies = {};
		for (var m = 0; m < measures.length; m++) {
			var measure = measures[m].measure;
			self.containers.Measure.add(new OLAPItem(self, "measure", measure.UniqueName, measure.Caption, measure.Description));
		}
		for (var d = 0; d < dimensions.length; d++) {
			var hierarchies = dimensions[d].dimension.hierarchies;
			for (var h = 0; h < hierarchies.length; h++) {
				var hierarchy = hierarchies[h].hierarchy;
				self.hierarchies[hierarchy.UniqueName] = { caption: hierarchy.Caption, levelCount: hierarchy.LevelCount };
				self.containers.Dimension.add(new OLAPItem(self, "hierarchy", hierarchy.UniqueName, hierarchy.Caption, hierarchy.Description));
			}
		}
		if (settings) self.applySettings(settings);
		self.writeSettings();
		if (autorun && self.isRunnable()) self.run();
	});
};

/* Puts the items where a <BIViewerSettings> document (text or parsed) has them. */
OLAPViewer.Viewer.prototype.applySettings = function (settings) {
	var doc = typeof settings === "string" ? IJL.parseXml(settings) : settings, c = this.containers, i;
	var all = c.XAxis.items.concat(c.YAxis.items);
	for (i = 0; i < all.length; i++) c.Dimension.add(all[i]);
	for (i = 0; i < c.Measure.items.length; i++) c.Measure.items[i].select(false);
	var axes = { Columns: c.XAxis, Rows: c.YAxis };
	for (var axis in axes) {
		var axisNode = doc.getElementsByTagName(axis)[0];
		if (!axisNode) continue;
		var showEmpty = axisNode.getAttribute("showEmpty") === "True";
		if (axis === "Columns") this.showEmptyColumns = showEmpty; else this.showEmptyRows = showEmpty;
		var dims = axisNode.getElementsByTagName("Dimension");
		for (i = 0; i < dims.length; i++) {
			var item = c.Dimension.find(dims[i].getAttribute("id"));
			if (!item) continue;
			axes[axis].add(item);
			item.members = [];
			var members = dims[i].getElementsByTagName("Item");
			for (var k = 0; k < members.length; k++) item.members.push(members[k].getAttribute("id"));
		}
	}
	var measures = doc.getElementsByTagName("Measure");
	for (i = 0; i < measures.length; i++) {
		var measure = c.Measure.find(measures[i].getAttribute("id"));
		if (measure) measure.select(true);
	}
	var filters = doc.getElementsByTagName("Filter");
	this.filters = [];
	for (i = 0; i < filters.length; i++)
		this.filters.push({ hierarchy: filters[i].getAttribute("hierarchy"), operator: filters[i].getAttribute("operator"), expression: filters[i].getAttribute("expression") });
};

OLAPViewer.Viewer.prototype.selectedMeasures = function () {
	var items = this.containers.Measure.items, selected = [];
	for (var i = 0; i < items.length; i++) if (items[i].selected) selected.push(items[i].uniqueName);
	return selected;
};

OLAPViewer.Viewer.prototype.isRunnable = function () {
	return this.selectedMeasures().length > 0;
};

/* The settings document QueryBuilder.LoadSettings reads; drill replaces one hierarchy's members. */
OLAPViewer.Viewer.prototype.settingsXml = function (drill) {
	var xml = "<BIViewerSettings><Cube id=\"" + IJL.escapeXml(this.cube) + "\" />";
	var axes = [["Columns", this.containers.XAxis, this.showEmptyColumns], ["Rows", this.containers.YAxis, this.showEmptyRows]];
	for (var a = 0; a < axes.length; a++) {
		xml += "<" + axes[a][0] + " showEmpty=\"" + (axes[a][2] ? "True" : "False") + "\">";
		var items = axes[a][1].items;
		for (var i = 0; i < items.length; i++) {
			var members = drill && drill.hierarchy === items[i].uniqueName ? [drill.member + ".CHILDREN"] : items[i].members;
			xml += "<Dimension id=\"" + IJL.escapeXml(items[i].uniqueName) + "\">";
			for (var m = 0; m < members.length; m++) xml += "<Item id=\"" + IJL.escapeXml(members[m]) + "\" />";
			xml += "</Dimension>";
		}
		xml += "</" + axes[a][0] + ">";
	}
	var measures = this.selectedMeasures();
	xml += "<Measures>";
	for (var k = 0; k < measures.length; k++) xml += "<Measure id=\"" + IJL.escapeXml(measures[k]) + "\" />";
	return xml + "</Measures>" + this.filtersXml() + "</BIViewerSettings>";
};

OLAPViewer.Viewer.prototype.filtersXml = function () {
	var xml = "<Filters>";
	for (var i = 0; i < this.filters.length; i++) {
		var f = this.filters[i];
		xml += "<Filter hierarchy=\"" + IJL.escapeXml(f.hierarchy) + "\" operator=\"" + IJL.escapeXml(f.operator) + "\" expression=\"" + IJL.escapeXml(f.expression) + "\" />";
	}
	return xml + "</Filters>";
};

OLAPViewer.Viewer.prototype.writeSettings = function () {
	this.el("_SettingsXml").value = encodeURIComponent(this.settingsXml());
};

OLAPViewer.Viewer.prototype.settingsChanged = function () {
	this.writeSettings();
	if (this.isRunnable()) {
		this.refreshWindow.show();
		this.enableButton("Refresh");
	}
	else this.refreshWindow.hide();
};

/* Runs the query into the data area; keepBreadcrumb when a breadcrumb step runs it. */
OLAPViewer.Viewer.prototype.run = function (keepBreadcrumb) {
	var self = this, settings = this.settingsXml();
	if (!this.isRunnable()) return;
	this.writeSettings();
	this.refreshWindow.hide();
	this.callback(["RunXmlQuery", IJL.encodePart(settings)], function (html) {
		self.el("_DataDiv").innerHTML = html;
		self.hasQuery = true;
		self.enableButtons();
		if (!keepBreadcrumb) self.breadcrumb.reset(settings);
		if (self.kpisShown) self.loadKpis();
	});
};

/* A drill-down image was clicked: the member's children go under its row; a second click takes them away. */
OLAPViewer.Viewer.prototype.drillDown = function (img, member, hierarchy) {
	var self = this, row = IJL.closest(img, "TR");
	var settings = this.settingsXml({ hierarchy: hierarchy, member: member });
	if (img.expandedRows) {
		for (var i = 0; i < img.expandedRows.length; i++) row.parentNode.removeChild(img.expandedRows[i]);
		img.expandedRows = null;
		this.breadcrumb.remove(member);
		return;
	}
	this.callback(["RunSubQuery", IJL.encodePart(settings)], function (html) {
		var holder = IJL.create("tbody", { innerHTML: html }), added = [], next = row.nextSibling;
		while (holder.rows.length) {
			var child = holder.rows[0];
			child.className += " OVSubRow";
			row.parentNode.insertBefore(child, next);
			added.push(child);
		}
		img.expandedRows = added;
		self.breadcrumb.add(IJL.closest(img, "TD").textContent, settings, member);
	});
};

OLAPViewer.Viewer.prototype.toggleKpis = function () {
	this.kpisShown = !this.kpisShown;
	this.el("_KPIDiv").style.display = this.kpisShown ? "block" : "none";
	this.showKpiButton(this.kpisShown);
	if (this.kpisShown) this.loadKpis();
};

OLAPViewer.Viewer.prototype.showKpiButton = function (selected) {
	IJL.$(this.id + "_BIButtonKpi_Enabled").style.display = selected ? "none" : "";
	IJL.$(this.id + "_BIButtonKpi_Selected").style.display = selected ? "" : "none";
};

OLAPViewer.Viewer.prototype.loadKpis = function () {
	var div = this.el("_KPIDiv");
	this.callback(["Kpi", this.cube, this.filtersXml().replace(/~/g, "&#126;")], function (result) {
		var kpis = IJL.evalLiteral(result).kpis, rows = [];
		for (var i = 0; i < kpis.length; i++) {
			var k = kpis[i].kpi;
			rows.push([IJL.escapeHtml(k.Caption), IJL.escapeHtml(k.Value), IJL.escapeHtml(k.Goal),
				"<img src=\"" + k.StatusImageUrl + "\" alt=\"" + k.Status + "\" title=\"Status " + k.Status + "\" />",
				"<img src=\"" + k.TrendImageUrl + "\" alt=\"" + k.Trend + "\" title=\"Trend " + k.Trend + "\" />"]);
		}
		div.innerHTML = "";
		div.appendChild(new IJL.UI.Table(["KPI", "Value", "Goal", "Status", "Trend"], rows).element);
	});
};

/* Posts an export callback in a form, so that the browser saves the file it answers with. */
OLAPViewer.Viewer.prototype.exportFile = function (command, settings) {
	var form = window._form || document.forms[0];
	IJL.postForm(form.action, {
		__CALLBACKID: this.id,
		__CALLBACKPARAM: command + "~" + IJL.encodePart(settings),
		__VIEWSTATE: form.__VIEWSTATE ? form.__VIEWSTATE.value : ""
	}, this.id + "_ExportFrame");
};

/* The data area's context menu, on a cell that carries its tuple. */
OLAPViewer.Viewer.prototype.openMenu = function (e) {
	var cell = e.target && IJL.closest(e.target, "TD");
	if (!this.enableDrillthrough || !cell || !cell.getAttribute("tuple")) return true;
	OLAPViewer.menuViewer = this;
	this.menuCell = cell;
	var menu = this.el("_DataContextMenu");
	menu.style.left = e.pageX + "px";
	menu.style.top = e.pageY + "px";
	menu.style.display = "block";
	return false;
};

/* The fact rows under the menu's cell: the cell's members as the only axis members, the filters kept. */
OLAPViewer.Viewer.prototype.drillthrough = function (cell) {
	var self = this, pairs = cell.getAttribute("tuple").split("|"), rows = "", measures = "";
	for (var i = 0; i < pairs.length; i++) {
		var at = pairs[i].indexOf("="), hierarchy = pairs[i].substring(0, at), member = pairs[i].substring(at + 1);
		if (hierarchy === "[Measures]") measures += "<Measure id=\"" + IJL.escapeXml(member) + "\" />";
		else rows += "<Dimension id=\"" + IJL.escapeXml(hierarchy) + "\"><Item id=\"" + IJL.escapeXml(member) + "\" /></Dimension>";
	}
	var settings = "<BIViewerSettings><Cube id=\"" + IJL.escapeXml(this.cube) + "\" /><Options drillthrough=\"true\" /><Rows>" + rows +
		"</Rows><Measures>" + measures + "</Measures>" + this.filtersXml() + "</BIViewerSettings>";
	this.callback(["Drillthrough", IJL.encodePart(settings)], function (html) { self.drillthroughWindow.show(html, settings); });
};

/* The context menu's mouseover and mouseout: whether a click elsewhere should close it. */
function OLAPViewer_SwitchMenu() {
	OLAPViewer.menuHover = !OLAPViewer.menuHover;
}

/* The context menu's one item, Drillthrough. */
function OLAPViewer_ClickMenu() {
	var viewer = OLAPViewer.menuViewer;
	viewer.el("_DataContextMenu").style.display = "none";
	OLAPViewer.menuHover = false;
	viewer.drillthrough(viewer.menuCell);
}
