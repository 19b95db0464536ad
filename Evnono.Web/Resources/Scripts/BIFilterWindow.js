/* BIFilterWindow: the filters in force, and the members of a hierarchy to filter on (a member's children come
   from the server on demand). Choosing a member, or "Text filter", opens BIFilterOptionsWindow. */
function BIFilterWindow(viewer) {
	var self = this;
	this.viewer = viewer;
	this.options = new BIFilterOptionsWindow(viewer);
	this.window = new IJL.UI.Window("Filter", 380);
	var form = IJL.create("div");
	this.current = IJL.create("div", { className: "BIFilterList" }, form);
	this.hierarchy = IJL.create("select", {}, form);
	this.hierarchy.onchange = function () { self.loadMembers(); };
	var text = IJL.create("input", { type: "button", value: "Text filter", className: "IJLButton" }, form);
	text.onclick = function () { self.options.show(self.hierarchy.value, "Contains", ""); };
	this.members = IJL.create("div", { className: "BIFilterMembers" }, form);
	this.window.setContent(form);
}

BIFilterWindow.prototype.show = function () {
	var hierarchies = this.viewer.hierarchies;
	this.hierarchy.innerHTML = "";
	for (var name in hierarchies)
		IJL.create("option", { value: name, textContent: hierarchies[name].caption }, this.hierarchy);
	this.renderFilters();
	this.window.show();
	this.loadMembers();
};

BIFilterWindow.prototype.renderFilters = function () {
	var self = this, filters = this.viewer.filters;
	this.current.innerHTML = filters.length ? "" : "No filters.";
	for (var i = 0; i < filters.length; i++) {
		var line = IJL.create("div", { textContent: filters[i].hierarchy + " " + filters[i].operator + " " + filters[i].expression + " " }, this.current);
		var remove = IJL.create("a", { href: "#", textContent: "[remove]" }, line);
		remove.onclick = (function (index) {
			return function () { filters.splice(index, 1); self.renderFilters(); self.viewer.settingsChanged(); return false; };
		})(i);
	}
};

BIFilterWindow.prototype.loadMembers = function () {
	this.members.innerHTML = "";
	if (this.hierarchy.value) this.expand(this.members, this.hierarchy.value);
};

/* Lists the children of a hierarchy's top or of a member under the given element. */
BIFilterWindow.prototype.expand = function (under, parent) {
	var self = this, hierarchy = this.hierarchy.value, info = this.viewer.hierarchies[hierarchy];
	this.viewer.callback(["GetLevelMembers", IJL.encodePart(this.viewer.cube), IJL.encodePart(hierarchy), IJL.encodePart(parent), info.levelCount, "members"],
		function (result) {
			var members = IJL.evalLiteral(result).members;
			for (var i = 0; i < members.length; i++) {
				var member = members[i].member;
				var line = IJL.create("div", { className: "BIFilterMember" }, under);
				var children = IJL.create("div", { style: "margin-left:14px" });
				if (member.ChildCount > 0) {
					var plus = IJL.create("a", { href: "#", textContent: "[+] " }, line);
					plus.onclick = (function (uniqueName, box) {
						return function () { this.onclick = function () { return false; }; self.expand(box, uniqueName); return false; };
					})(member.UniqueName, children);
				}
				var caption = IJL.create("a", { href: "#", textContent: member.Caption }, line);
				caption.onclick = (function (uniqueName) {
					return function () { self.options.show(hierarchy, "Equal", uniqueName); return false; };
				})(member.UniqueName);
				line.appendChild(children);
			}
		});
};
