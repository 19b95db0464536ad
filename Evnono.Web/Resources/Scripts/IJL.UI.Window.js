/* IJL.UI.Window: a floating window with a title bar, a close button and a content area. */
IJL.UI.Window = function (title, width) {
	var self = this;
	this.element = IJL.create("div", { className: "IJLWindow", style: "display:none;width:" + (width || 320) + "px" }, document.body);
	var bar = IJL.create("div", { className: "IJLWindowTitle" }, this.element);
	IJL.create("span", { textContent: title }, bar);
	var close = IJL.create("span", { className: "IJLWindowClose", textContent: "\u00d7", title: "Close" }, bar);
	close.onclick = function () { self.hide(); };
	this.content = IJL.create("div", { className: "IJLWindowContent" }, this.element);
};

IJL.UI.Window.prototype.setContent = function (content) {
	this.content.innerHTML = "";
	if (typeof content === "string") this.content.innerHTML = content;
	else this.content.appendChild(content);
};

/* The z-index of the window shown last, so that it opens above the others. */
IJL.UI.Window.top = 100;

IJL.UI.Window.prototype.show = function () {
	this.element.style.display = "block";
	this.element.style.zIndex = ++IJL.UI.Window.top;
	this.element.style.left = Math.max(10, (window.innerWidth - this.element.offsetWidth) / 2 + window.pageXOffset) + "px";
	this.element.style.top = (window.pageYOffset + 60) + "px";
};

IJL.UI.Window.prototype.hide = function () {
	this.element.style.display = "none";
};

/* Adds a button under the content. */
IJL.UI.Window.prototype.addButton = function (text, onclick) {
	var button = IJL.create("input", { type: "button", value: text, className: "IJLButton" }, this.content);
	button.onclick = onclick;
	return button;
};
