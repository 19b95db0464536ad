/* IJL.Core: the small DOM, text and form helpers the viewer's scripts share. */
var IJL = window.IJL || {};
IJL.UI = IJL.UI || {};

IJL.$ = function (id) {
	return document.getElementById(id);
};

/* Creates an element with the given properties (style and className included) under an optional parent. */
IJL.create = function (tag, props, parent) {
	var el = document.createElement(tag);
	for (var name in props || {}) {
		if (name === "style") el.style.cssText = props.style;
		else el[name] = props[name];
	}
	if (parent) parent.appendChild(el);
	return el;
};

IJL.escapeXml = function (text) {
	return String(text).replace(/&/g, "&amp;").replace(/</g, "&lt;").replace(/>/g, "&gt;").replace(/"/g, "&quot;");
};

IJL.escapeHtml = IJL.escapeXml;

/* A part of a callback argument that the server URL-decodes; the server splits the argument on "~", so it is encoded too. */
IJL.encodePart = function (text) {
	return encodeURIComponent(text).replace(/~/g, "%7E");
};

/* The server answers with JavaScript literals ('{...}' strings or {...} objects); this reads one. */
IJL.evalLiteral = function (text) {
	var value = new Function("return (" + text + ");")();
	return typeof value === "string" ? IJL.evalLiteral(value) : value;
};

IJL.parseXml = function (text) {
	return new DOMParser().parseFromString(text, "text/xml");
};

IJL.closest = function (el, tag) {
	while (el && el.tagName !== tag) el = el.parentNode;
	return el;
};

/* Posts fields to the page in a hidden frame, so an attachment it answers with is saved by the browser. */
IJL.postForm = function (action, fields, frameName) {
	if (!IJL.$(frameName)) IJL.create("iframe", { id: frameName, name: frameName, style: "display:none" }, document.body);
	var form = IJL.create("form", { method: "post", action: action, target: frameName, style: "display:none" }, document.body);
	for (var name in fields) IJL.create("input", { type: "hidden", name: name, value: fields[name] }, form);
	form.submit();
	document.body.removeChild(form);
};
